/*
 * Loads XML janc definition files and caches one parsed JancDefine per file path. The cached entry
 * is reused until the file's last-write time changes. GetJancDefineInfo does the check and reload
 * under a lock keyed on the path, and the synchronized Hashtable holds the shared map. Parsing
 * maps the root's session attribute to a session type, then passes each child element to
 * JancObject.ParseXmlElement.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Factory.Impl
{
	class CachedJanc
	{
		private static Hashtable _htJancDefine;

		static CachedJanc()
		{
			_htJancDefine=Hashtable.Synchronized(new Hashtable());
		}

		public static JancDefineInfo GetJancDefineInfo(string filepath)
		{
			using(HashCodeLock.GlobalLock.Lock(filepath))
			{
				DateTime dt=File.GetLastWriteTime(filepath);
				if(_htJancDefine.Contains(filepath))
				{
					JancDefineInfo r=(JancDefineInfo)_htJancDefine[filepath];
					// The times must be equal for a hit; a write time that moved either way forces
					// a reload.
					if(r.FileDateTime==dt)
						return r;
				}
				JancDefineInfo nr=new JancDefineInfo(LoadJancDefineFromFile(filepath),dt);
				_htJancDefine[filepath]=nr;
				return nr;
			}
		}

		public static JancDefine GetJancDefine(string filepath)
		{
			return GetJancDefineInfo(filepath).Define;
		}

		private static JancDefine LoadJancDefineFromFile(string filepath)
		{
			try
			{
				XmlDocument xd=new XmlDocument();
				xd.Load(filepath);
				return ParseXmlDocument(xd);
			}
			catch(Exception x)
			{
				// Any load or parse failure is rethrown as JancParseException, with the original
				// as the inner exception.
				throw(new JancParseException("加载janc定义时发生错误.",x));
			}
		}

		public static JancDefine ParseXmlDocument(XmlDocument xd)
		{
			switch(xd.DocumentElement.LocalName)
			{
			case "janc":
				break;
			default:
				throw(new JancParseException("根节点必须是 janc "));
			}
			JancDefine jd=new JancDefine();
			// ToLower makes the match case-insensitive, and a missing attribute reads as "", so it
			// falls to Requires.
			string sessionvalue=xd.DocumentElement.GetAttribute("session").ToLower();
			switch(sessionvalue)
			{
			case "":case "default":
				jd.SessionType=JancDefineSessionType.Requires;
				break;
			case "true":case "yes":case "on":case "1":
				jd.SessionType=JancDefineSessionType.Requires;
				break;
			case "false":case "none":case "no":case "off":case "0":
				jd.SessionType=JancDefineSessionType.None;
				break;
			case "readonly":
				jd.SessionType=JancDefineSessionType.ReadOnly;
				break;
			default:
				throw(new Exception("无效的janc/session值"));
			}
			XmlNodeList nlobjects=xd.DocumentElement.SelectNodes("*");
			foreach(XmlElement e in nlobjects)
				jd.Objects.Add(JancObject.ParseXmlElement(e));
			return jd;
		}
	}
}
