/*
 * Drives the running host over HTTP through the shared "host" fixture. The tests use sample.janc
 * and definition files they write next to it in 001_FactoryImpl, each deleted in a finally block.
 * Together they check the test page, the generated script, method invocation, session handling,
 * rejected requests and the reloading of a changed definition.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using Factory.Impl;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Tests in the same collection share one Host instance and do not run in parallel with each
	/// other.
	/// </summary>
	[Collection("host")]
	public class FactoryHostTests
	{
		const string Sample="/001_FactoryImpl/sample.janc";

		/// <summary>
		/// Overwrites any file of that name in the served folder and returns the full path so the
		/// caller can delete it.
		/// </summary>
		static string Write(string name,string xml)
		{
			string path=Path.Combine(Host.Root,"001_FactoryImpl",name);
			File.WriteAllText(path,xml);
			return path;
		}

		[Fact]
		public void TestPageAnswersUnlessTheDefinitionIsBroken()
		{
			HttpWebResponse r=Host.Request(Sample);
			Assert.Equal("text/html",r.ContentType);
			Assert.Equal("恭喜.该Janc服务能正确发布.",Host.Text(r));
			// An object element without a name attribute cannot be parsed, as DefinitionTests also
			// shows, so the host answers this definition with status 500.
			string path=Write("broken.janc","<janc><object/></janc>");
			try{ Assert.Equal(HttpStatusCode.InternalServerError,Host.Request("/001_FactoryImpl/broken.janc").StatusCode); }
			finally{ File.Delete(path); }
		}

		[Fact]
		public void ScriptHoldsTheRuntimeAndOneVarPerObject()
		{
			Encoding gb=Encoding.GetEncoding("GB2312");
			// The script body is read as GB2312. The prefix P_ is prepended to each object's
			// variable name, giving P_JMath.
			string script=Host.Text(Host.Request(Sample+"?type=script&prefix=P_"),gb);
			Assert.Contains("var zentanexjancobjectbuilder=function(url,objectname,methods)",script);
			Assert.EndsWith("\nvar P_JMath=zentanexjancobjectbuilder('http://127.0.0.1:8080"+Sample+"','JMath',['Sqrt','Pow','LeapYear']);",script);
			// A prefix containing '-' still gets a normal response whose body is a script that
			// starts with an alert, not an HTTP error.
			Assert.StartsWith("alert('Janc服务器错误\\n",Host.Text(Host.Request(Sample+"?type=script&prefix=P-"),gb));
			MethodInfo makePath=typeof(ScriptHandler).GetMethod("MakePath",BindingFlags.NonPublic|BindingFlags.Static);
			// MakePath is private and is reached by reflection. Given a request for an https URL,
			// the method path it builds starts with that request's scheme and host.
			Assert.StartsWith("https://example.org/",(string)makePath.Invoke(null,new object[]{new HttpRequest("","https://example.org"+Sample,"type=script")}));
		}

		[Fact]
		public void InvokeAnswersResultsOrExceptions()
		{
			string cookie;
			// Pow with the arguments 2 and 10 returns 2^10 = 1024, which is formatted as a number.
			Assert.Contains("<response type=\"number\">1024</response>",Host.Invoke(Sample,"JMath","Pow","<janc><request><arg type=\"number\">2</arg><arg type=\"number\">10</arg></request></janc>",out cookie));
			// 2024 is divisible by 4 but not by 100, so LeapYear returns True.
			Assert.Contains("<response type=\"boolean\">True</response>",Host.Invoke(Sample,"JMath","LeapYear","<janc><request><arg type=\"number\">2024</arg></request></janc>",out cookie));
			Assert.Contains("参数个数不符合",Host.Invoke(Sample,"JMath","Sqrt","<janc><request/></janc>",out cookie));
			// An unknown object name still yields a response body: the NullReferenceException is
			// written as an exception element.
			Assert.Contains("<exception type=\"System.NullReferenceException\"",Host.Invoke(Sample,"Nothing","Sqrt","<janc><request/></janc>",out cookie));
			// The unclosed "<janc>" fails XML parsing, and that failure comes back as an
			// XmlException element.
			Assert.Contains("<exception type=\"System.Xml.XmlException\"",Host.Invoke(Sample,"JMath","Sqrt","<janc>",out cookie));
		}

		[Fact]
		public void SessionFollowsTheDefinition()
		{
			foreach(string session in new string[]{"none","readonly","true"})
			{
				// Thread.MemoryBarrier is a parameterless void method, so it answers "undefined"
				// whatever the session mode is.
				string path=Write("session.janc","<janc session=\""+session+"\"><object name=\"T\"><method name=\"MemoryBarrier\" type=\"System.Threading.Thread\" assembly=\"mscorlib\"/></object></janc>");
				try
				{
					string cookie;
					Assert.Contains("<response type=\"undefined\" />",Host.Invoke("/001_FactoryImpl/session.janc","T","MemoryBarrier","<janc><request/></janc>",out cookie));
					// A session cookie is expected for "readonly" and "true", and none is expected
					// for "none".
					Assert.Equal(session!="none",cookie!=null&&cookie.Contains("ASP.NET_SessionId="));
				}
				finally{ File.Delete(path); }
			}
		}

		[Fact]
		public void OtherRequestsEndIn500()
		{
			Assert.Equal(HttpStatusCode.InternalServerError,Host.Request(Sample,"POST").StatusCode);
			// Both a POST and an unknown type value end in status 500.
			Assert.Equal(HttpStatusCode.InternalServerError,Host.Request(Sample+"?type=html").StatusCode);
		}

		[Fact]
		public void ChangedDefinitionIsReloaded()
		{
			string path=Write("reload.janc","<janc><object name=\"Before\"/></janc>");
			try
			{
				Assert.Contains("\nvar Before=",Host.Text(Host.Request("/001_FactoryImpl/reload.janc?type=script")));
				Write("reload.janc","<janc><object name=\"After\"/></janc>");
				// Moving the write time a minute ahead makes the new file's timestamp differ from
				// the one first loaded, even if both writes fall within the same clock tick.
				File.SetLastWriteTime(path,DateTime.Now.AddMinutes(1));
				string script=Host.Text(Host.Request("/001_FactoryImpl/reload.janc?type=script"));
				Assert.Contains("\nvar After=",script);
				Assert.DoesNotContain("\nvar Before=",script);
			}
			finally{ File.Delete(path); }
		}
	}
}
