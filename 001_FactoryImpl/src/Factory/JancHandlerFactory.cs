/*
 * For each request, picks a handler variant that matches the session type declared in the
 * requested file's definition.
 */
using System.Web;
using System.Web.SessionState;
using Factory.Impl;

namespace Factory
{
	/// <summary>
	/// JancHandlerFactory根据访问的文件中janc定义的会话类型，
	/// 返回相应的JancHandler。
	/// </summary>
	public class JancHandlerFactory : IHttpHandlerFactory {
		/// <summary>
		/// Handlers are not pooled here, so there is nothing to release.
		/// </summary>
		public void ReleaseHandler(IHttpHandler handler) {}
		public IHttpHandler GetHandler(HttpContext context, string requestType, string url,string pathTranslated) {
			JancDefine janc;
			try {
				string realpath = context.Request.PhysicalPath;
				janc = CachedJanc.GetJancDefine(realpath);
			} catch {
				return new JancHandler_RequiresSessionState();
			}
			if (janc.SessionType == JancDefineSessionType.Requires)
				return new JancHandler_RequiresSessionState();
			else if (janc.SessionType == JancDefineSessionType.ReadOnly)
				return new JancHandler_ReadOnlySessionState();
			else return new JancHandler();
		}
	}
}
