// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController), which Mono
// does not implement on Linux. It keeps the state of one service in memory, with just what the
// configuration form calls: a service starts Stopped, Start and Stop make it pending, and Refresh
// settles a pending state.
using System;

namespace System.ServiceProcess {
	public enum ServiceControllerStatus {
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7,
	}

	public class ServiceController {
		string serviceName;
		ServiceControllerStatus status = ServiceControllerStatus.Stopped;

		public ServiceController(string name) {
			serviceName = name;
		}

		public ServiceControllerStatus Status {
			get { return status; }
		}

		public void Refresh() {
			if (status == ServiceControllerStatus.StartPending)
				status = ServiceControllerStatus.Running;
			else if (status == ServiceControllerStatus.StopPending)
				status = ServiceControllerStatus.Stopped;
		}

		public void Start() {
			if (status != ServiceControllerStatus.Stopped)
				throw new InvalidOperationException("Cannot start service " + serviceName + ": it is " + status + ".");
			status = ServiceControllerStatus.StartPending;
		}

		public void Stop() {
			if (status != ServiceControllerStatus.Running)
				throw new InvalidOperationException("Cannot stop service " + serviceName + ": it is " + status + ".");
			status = ServiceControllerStatus.StopPending;
		}
	}
}
