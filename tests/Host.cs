using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Runs the README's start script for the tests of the "host" collection and stops it after them.
	/// </summary>
	public class Host : IDisposable
	{
		public static readonly string Root=Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"../../../.."));
		private Process start;

		public Host()
		{
			start=Process.Start(new ProcessStartInfo("bash","start"){WorkingDirectory=Root,UseShellExecute=false});
			for(int i=0;i<120;i++)
			{
				try{ if(Request("/001_FactoryImpl/sample.janc").StatusCode==HttpStatusCode.OK) return; }
				catch(WebException){}
				Thread.Sleep(500);
			}
			throw new Exception("the host did not answer");
		}

		public void Dispose()
		{
			Process.Start("kill","-TERM "+start.Id).WaitForExit();
			start.WaitForExit(20000);
		}

		public static HttpWebResponse Request(string path,string method="GET",params string[] headers)
		{
			HttpWebRequest r=(HttpWebRequest)WebRequest.Create("http://127.0.0.1:8080"+path);
			r.Method=method;
			if(method=="POST") r.ContentLength=0;
			for(int i=0;i<headers.Length;i+=2) r.Headers[headers[i]]=headers[i+1];
			try{ return (HttpWebResponse)r.GetResponse(); }
			catch(WebException x) when(x.Response!=null){ return (HttpWebResponse)x.Response; }
		}

		public static string Text(HttpWebResponse r,Encoding e=null)
		{
			using(StreamReader sr=new StreamReader(r.GetResponseStream(),e??Encoding.UTF8)) return sr.ReadToEnd();
		}

		/// <summary>
		/// Calls a method through ?type=invoke; the request XML goes in the client's two-character form for
		/// single bytes, which the server's decoding reads like its other forms.
		/// </summary>
		public static string Invoke(string path,string obj,string method,string requestXml,out string cookie)
		{
			const string f2="QRSTUVWXYZabcdef";
			StringBuilder sb=new StringBuilder();
			foreach(char c in requestXml) sb.Append(f2[c%16]).Append(f2[c>>4]);
			HttpWebResponse r=Request(path+"?type=invoke","GET","jancobject",obj,"jancmethod",method,"janclexml",sb.ToString());
			cookie=r.Headers["Set-Cookie"];
			return Text(r);
		}
	}

	[CollectionDefinition("host")]
	public class HostCollection : ICollectionFixture<Host> {}
}
