/*
 * Serves one remote call. HandleInternal reads the object name, method name and encoded request
 * XML from headers, and finds the MethodInfo in the cached definition. It converts each arg
 * element to its parameter type and invokes the method with no target. Handle wraps the result, or
 * any exception, in a janc document sent as uncached UTF-8 XML. ZentanexDecode reverses the
 * client's character encoding of the request.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml;

namespace Factory.Impl
{
	class InvokeHandler
	{
		public static void Handle(HttpContext context)
		{
			XmlDocument xdresponse=new XmlDocument();
			xdresponse.LoadXml("<janc/>");

			// Failures in HandleInternal or formatting become an exception element in a normal XML
			// reply. An exception thrown by the invoked method arrives wrapped in
			// TargetInvocationException, and ToString carries the inner one.
			try
			{
				ClientType resultobj=HandleInternal(context);
				XmlElement eresponse=xdresponse.CreateElement("response");
				resultobj.FormatElement(eresponse);
				xdresponse.DocumentElement.AppendChild(eresponse);
			}
			catch(Exception x)
			{
				XmlElement eexception=xdresponse.CreateElement("exception");
				eexception.SetAttribute("type",x.GetType().FullName);
				eexception.SetAttribute("message",x.Message);
				eexception.SetAttribute("stacktrace",x.StackTrace);
				eexception.InnerText=x.ToString();
				xdresponse.DocumentElement.AppendChild(eexception);
			}

			context.Response.Expires=0;
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			context.Response.ContentEncoding=System.Text.Encoding.UTF8;
			context.Response.ContentType="text/xml";

			// The document is buffered first, so Content-Length can be set from its exact byte
			// count before the body is written.
			using(MemoryStream ms=new MemoryStream())
			{
				xdresponse.Save(ms);
				context.Response.AddHeader("Content-Length",ms.Length.ToString());
				context.Response.BinaryWrite(ms.ToArray());
			}
		}

		/// <summary>
		/// Call details arrive in the jancobject, jancmethod and janclexml request headers;
		/// janclexml holds the request XML in the encoding that ZentanexDecode reverses.
		/// </summary>
		static ClientType HandleInternal(HttpContext context)
		{
			string objectname=context.Request.Headers["jancobject"];
			string methodname=context.Request.Headers["jancmethod"];
			string lexml=context.Request.Headers["janclexml"];

			if(objectname==null||objectname.Length==0)
				throw new Exception("没有定义的header:jancobject");
			if(methodname==null||methodname.Length==0)
				throw new Exception("没有定义的header:jancmethod");

			string janckey=context.Request.PhysicalPath;
			
			JancDefine jancdefine=CachedJanc.GetJancDefine(janckey);
			JancMethod jancmethod=jancdefine.Objects[objectname].Methods[methodname];
			MethodInfo mi=jancmethod.Method;
			
			XmlDocument xdrequest=new XmlDocument();
			// With no resolver, the parser does not fetch external resources, such as DTDs, named
			// in the request.
			xdrequest.XmlResolver=null;
			xdrequest.LoadXml(ZentanexDecode(lexml));

			if(xdrequest.DocumentElement.LocalName!="janc")
				throw new Exception("非法的XML文档Root:"+xdrequest.DocumentElement.LocalName);
			
			XmlNodeList nlrequesteles=xdrequest.DocumentElement.SelectNodes("*");
			// Exactly one child element is accepted, and it must be request.
			if(nlrequesteles.Count!=1)
				throw new Exception("<janc/>下有多个element");
			XmlElement erequest=(XmlElement)nlrequesteles[0];
			if(erequest.LocalName!="request")
				throw new Exception("<janc/>下不是request");

			// Only children named arg count, and they map to parameters by position; a count
			// mismatch is rejected before any conversion.
			XmlNodeList nlargs=erequest.SelectNodes("arg");

			ParameterInfo[] pis=mi.GetParameters();

			if(pis.Length!=nlargs.Count)
				throw new Exception("参数个数不符合."+objectname+"."+methodname+"要求"+pis.Length+"个参数");

			ArrayList alparams=new ArrayList(pis.Length);
			for(int i=0;i<pis.Length;i++)
			{
				ClientType param=ClientType.ParseXmlElement((XmlElement)nlargs[i]);
				alparams.Add(param.ChangeToType(pis[i].ParameterType));
			}

			// The null target means the method is called as a static method.
			object res=mi.Invoke(null,alparams.ToArray());

			// A void method's null result is sent as undefined, not null.
			if(mi.ReturnType==typeof(void))
				return new ClientUndefined();
			else
				return ClientType.FromObject(res);
		}

		/// <summary>
		/// Reverses the client's ZentanexEncode. The first character picks the form: from f1, a
		/// three-character UTF-16 unit (for example "B","B","A" gives 1+1*16+0 = 17); from f2, a
		/// two-character single byte; otherwise a three-character pair of bytes, low byte first.
		/// </summary>
		static string ZentanexDecode(string str)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			
			int strlen=str.Length;
			// The extra characters of a group are consumed by ++i inside the body, so the loop's
			// own increment lands on the next group's first character.
			for(int i=0;i<strlen;i++)
			{
				char c=str[i];
				int f=f1.IndexOf(c);
				if(f>-1)
				{
					int fa=u64.IndexOf(str[++i]);
					int fb=u64.IndexOf(str[++i]);

					sb.Append((char)(f+fa*16+fb*1024));
					continue;
				}
				f=f2.IndexOf(c);
				if(f>-1)
				{
					int fa=f2.IndexOf(str[++i]);
					// For example, "RU" gives f=1 and fa=4, so 1+4*16 = 65, which is 'A'.
					sb.Append((char)(f+fa*16));
					continue;
				}
				else
				{
					int fa=f3.IndexOf(c);
					int fb=u64.IndexOf(str[++i]);
					int fc=u64.IndexOf(str[++i]);
					// For example, "g","B","A" gives 0+1*16+0 = 16, which appends char 16 and then
					// char 0.
					int cc=fa+fb*16+fc*1024;

					sb.Append((char)(cc%256));
					sb.Append((char)(cc>>8));
				}
			}

			return sb.ToString();
		}
		
		/// <summary>
		/// f1, f2 and f3 are the first three 16-character slices of u64. The slice holding a
		/// group's first character picks the form, and its index there gives the low four bits. For
		/// the f2 form, the second character gives the next four bits; for the other forms, the u64
		/// characters give the next six bits each.
		/// </summary>
		private static string u64="ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
		private static string f1=u64.Substring(0  ,16);
		private static string f2=u64.Substring(16 ,16);
		private static string f3=u64.Substring(32 ,16);
	}
}
