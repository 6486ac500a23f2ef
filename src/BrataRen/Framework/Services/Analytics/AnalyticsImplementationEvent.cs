/*
 * Message passed from an adapter through AnalyticsService.PublishEvent, holding a type string and
 * an optional payload.
 */
namespace BrataRen.Framework.Services.Analytics{
	public class AnalyticsImplementationEvent {

		public AnalyticsImplementationEvent (string type, object data) {
			this.type = type;
			this.data = data;
		}

		public string type {
			get;
			internal set;
		}

		public object data {
			get;
			internal set;
		}
	}
}
