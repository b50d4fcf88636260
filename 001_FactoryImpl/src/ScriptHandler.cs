/*
 * Generates the client script for a janc file. It writes Res.ScriptContent, then one
 * zentanexjancobjectbuilder declaration per object in the cached definition, passing the object's
 * name, its method names, and a URL rebuilt from the request. An error during generation is
 * returned as script that shows an alert with the escaped exception text.
 */
using System;
using System.Text;
using System.Web;

namespace Factory.Impl
{
	class ScriptHandler
	{
		public static void Handle(HttpContext context)
		{
			try
			{
				HandleInternal(context);
			}
			catch(Exception x)
			{
				context.Response.Write("alert('Janc服务器错误\\n"+EncodeJScript(x.ToString())+"');");
			}
		}

		private static void HandleInternal(HttpContext context)
		{
			context.Response.ContentType="text/plain";
			context.Response.ContentEncoding=System.Text.Encoding.GetEncoding("GB2312");

			string prefix=context.Request.QueryString["prefix"];
			// The prefix becomes part of a script variable name, so only letters, digits, _ and $
			// pass. With no prefix, Append(null) adds nothing.
			if(prefix!=null)
			{
				foreach(char c in prefix)
				{
					if(!(char.IsLetterOrDigit(c)||c=='_'||c=='$'))
						throw new Exception("无效的prefix");
				}
			}

			StringBuilder sb=new StringBuilder();

			sb.Append(Res.ScriptContent);

			string janckey=context.Request.PhysicalPath;
			
			JancDefine jancdefine=CachedJanc.GetJancDefine(janckey);
			
			foreach(JancObject jo in jancdefine.Objects)
			{
				sb.Append("\nvar ")
					.Append(prefix)
					.Append(jo.Name)
					.Append("=zentanexjancobjectbuilder('");
				sb.Append(MakePath(context.Request));
				sb.Append("','")
					.Append(jo.Name)
					.Append("',[");
				StringBuilder sb2=new StringBuilder();
				foreach(JancMethod m in jo.Methods)
				{
					if(sb2.Length!=0)sb2.Append(",");
					sb2.Append("'");
					sb2.Append(m.Name);
					sb2.Append("'");
				}
				sb.Append(sb2.ToString()).Append("]);");
			}

			context.Response.Write(sb);
		}

		private static string MakePath(HttpRequest r)
		{
			// The request's scheme is kept, and its default port is left out.
			return r.Url.Scheme+"://"+r.Url.Host+(r.Url.IsDefaultPort?"":":"+r.Url.Port)+r.FilePath;
		}

		public static string EncodeJScript(string str)
		{
			// The matched characters are backslash, both quotes, CR, LF, <, > and &. Escaping them
			// keeps the text inside the single-quoted alert literal.
			System.Text.RegularExpressions.Regex r=new System.Text.RegularExpressions.Regex(@"\\|\""|\r|\n|\'|\<|\>|\&",System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline);

			return r.Replace(str,
				new System.Text.RegularExpressions.MatchEvaluator(EncodeJScriptChar));
		}

		private static string EncodeJScriptChar(System.Text.RegularExpressions.Match m)
		{
			int ch=m.Value[0];
			string alphabet="0123456789ABCDEF";
			// Each match becomes a \xHH escape of its code; for example, '"' (34, 0x22) becomes
			// \x22. Every matched character is below 128, so two hex digits suffice.
			return "\\x"+alphabet[(ch&0xf0)/16]+alphabet[(ch&0xf)];
		}
	}
}
