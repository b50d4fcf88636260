/*
 * Loads the requested file's definition so that parse errors surface, then writes a fixed HTML
 * confirmation message.
 */
using System.Web;

namespace Factory.Impl
{
	class HtmlHandler
	{
		public static void Handle(HttpContext context)
		{
			string janckey=context.Request.PhysicalPath;
			CachedJanc.GetJancDefine(janckey);

			context.Response.ContentType="text/html";

			context.Response.Write("恭喜.该Janc服务能正确发布.");
		}
	}
}
