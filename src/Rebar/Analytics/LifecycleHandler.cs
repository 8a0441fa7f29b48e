/*
 * Base for platform lifecycle hooks that forward pause, resume and destroy to a ConcreteAnalytics
 * object; each one tells the session manager first and then changes the analytics state.
 */
using Rebar.Util;
using UnityEngine;

namespace Rebar.Analytics {

	public abstract class LifecycleHandler {

		private ConcreteAnalytics analytics;
		
		protected LifecycleHandler() { }

		/// <summary>
		/// Must run before the protected App methods, which dereference analytics.
		/// </summary>
		public void Init(ConcreteAnalytics analytics) {
			this.analytics = analytics;
			this.InitInternal();
		}

		protected abstract void InitInternal();

		public abstract AppInstance GetCurrentAppInstance();

		protected void AppPaused() {
			this.analytics.GetSessionManager().AppPaused();
			this.analytics.Pause();
		}

		protected void AppResumed() {
			this.analytics.GetSessionManager().AppResumed();
			this.analytics.Resume();
		}

		protected void AppDestroyed() {
			this.analytics.GetSessionManager().AppDestroyed();
			this.analytics.Shutdown();
		}
	}
}
