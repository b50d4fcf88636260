/*
 * Routes GET requests by their "type" query value to the HTML, script or invoke handler; the two
 * subclasses only add session marker interfaces.
 */
using System;
using System.Web;
using System.Web.SessionState;
namespace Factory.Impl {
	class JancHandler:IHttpHandler {
		public bool IsReusable{
			// The handler keeps no fields, so ASP.NET can reuse one instance across requests.
			get{return true;}
		}
		public void ProcessRequest(HttpContext context) {
			string method = context.Request.HttpMethod.ToUpper();
			if (method=="GET") {
				string type = context.Request.QueryString["type"];
				if (type==null || type.Length==0) {
					HtmlHandler.Handle(context);
					return;
				}
				if (type == "script") {
					ScriptHandler.Handle(context);
					return;
				}
				if (type == "invoke") {
					InvokeHandler.Handle(context);
					return;
				}
			}
			// Non-GET requests and unknown type values end here with a 500 error.
			throw new HttpException(500, "unknown request");
		}
	}
	/// <summary>
	/// The read-only marker gives session access without write locking.
	/// </summary>
	class JancHandler_ReadOnlySessionState:JancHandler, IReadOnlySessionState, IRequiresSessionState {}
	class JancHandler_RequiresSessionState:JancHandler, IRequiresSessionState {}
}
