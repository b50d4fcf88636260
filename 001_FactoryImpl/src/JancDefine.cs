/*
 * Models a parsed definition: a session type that defaults to Requires, plus named objects. Each
 * object holds named methods that are bound by reflection to public static methods.
 * JancObject.ParseXmlElement builds an object and calls JancMethod.ParseXmlElement for each child
 * element. The two collections wrap an ArrayList; lookup by name is a linear scan that returns the
 * first match, or null when there is none.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;
namespace Factory.Impl {
	internal enum JancDefineSessionType {
		None,
		ReadOnly,
		Requires
	}
	class JancDefine {
		public JancDefineSessionType SessionType {
			get {
				return st;
			}
			set {
				st = value;
			}
		}

		public JancObjectCollection Objects {
			get{
				return this.objs;
			}
		}

		private JancObjectCollection objs = new JancObjectCollection();
		/// <summary>
		/// A definition that never sets the session type asks for full session state.
		/// </summary>
		private JancDefineSessionType st = JancDefineSessionType.Requires;

		public JancDefine() {
		}
	}

	class JancObject {
		private string name;
		public JancObject(string name) {
			this.name = name;
		}
		public string Name{
			get{
				return this.name;
			}
		}
		private JancMethodCollection mc = new JancMethodCollection();
		public JancMethodCollection Methods{
			get{
				return mc;
			}
		}
		public static JancObject ParseXmlElement(XmlElement e) {
			// Every child element must be a "method"; any other element aborts parsing of the
			// whole object.
			if (e.LocalName!="object") throw new JancParseException("janc下必须是object");
			string name = e.GetAttribute("name");
			// GetAttribute returns an empty string when the attribute is missing, so the length
			// check catches a missing name.
			if (name==null || name.Length==0) throw new JancParseException("object下缺少@name属性");
			JancObject jo = new JancObject(name);
			foreach(XmlElement x in e.SelectNodes("*")) jo.Methods.Add(JancMethod.ParseXmlElement(x));
			return jo;
		}
	}

	class JancMethod {
		private string name;
		private MethodInfo mi;
		public JancMethod(string name, MethodInfo mi) {
			this.name = name;
			this.mi = mi;
		}
		public string Name {
			get{return this.name;}
		}
		public MethodInfo Method {
			get{return this.mi;}
		}
		public static JancMethod ParseXmlElement(XmlElement e) {
			if (e.LocalName!="method") throw new JancParseException("janc下必须是method");
			if (!e.HasAttribute("name")) throw new JancParseException("method下缺少@name属性");
			if (!e.HasAttribute("type")) throw new JancParseException("method下缺少@type属性");
			if (!e.HasAttribute("assembly")) throw new JancParseException("method下缺少@assembly属性");

			string name = e.GetAttribute("name");
			// internalName lets the exposed name differ from the method's own name. With
			// name="get" and internalName="GetItem", the code looks up GetItem and registers it as
			// "get".
			string internalName = name;
			if (e.HasAttribute("internalName")) internalName = e.GetAttribute("internalName");
			
			string type = e.GetAttribute("type");
			string assembly = e.GetAttribute("assembly");
			
			// Load and type failures throw their own exceptions, not JancParseException.
			Assembly a = Assembly.Load(assembly);
			Type t = a.GetType(type,true);
			// If the public static method is overloaded, GetMethod throws AmbiguousMatchException.
			MethodInfo m = t.GetMethod(internalName,BindingFlags.Static|BindingFlags.Public);
			if (m==null) throw new JancParseException("类型"+type+"中找不到公共静态方法:"+internalName);

			// Any parameter passed by reference (out or ref) is refused when the definition is parsed.
			foreach(ParameterInfo p in m.GetParameters())
				if (p.IsOut || p.ParameterType.IsByRef) throw new JancParseException("不支持out或ref的参数.:" + type + "." + internalName);

			// The method is stored under its exposed name, which is the key that the collection's
			// name indexer matches.
			return new JancMethod(name, m);
		}
	}

	class JancObjectCollection:ICollection {
		public JancObject this[int index]{
			get{
				return (JancObject)this.al[index];
			}
		}
		public JancObject this[string name]{
			get{
				// When names repeat, the first object added wins.
				foreach (JancObject jo in this.al) if (jo.Name==name) return jo;
				return null;
			}
		}
		/// <summary>
		/// Duplicates are not checked, so a repeated name can never be reached by name.
		/// </summary>
		internal void Add(JancObject obj){
			this.al.Add(obj);
		}
		public void CopyTo(Array array, int index) {
			this.al.CopyTo(array,index);
		}
		public bool IsSynchronized{
			get{
				return this.al.IsSynchronized;
			}
		}
		public int Count{
			get{
				return this.al.Count;
			}
		}
		public object SyncRoot{
			get{
				return this.al.SyncRoot;
			}
		}
		public IEnumerator GetEnumerator() {
			return this.al.GetEnumerator();
		}
		ArrayList al = new ArrayList();
	}

	/// <summary>
	/// Mirrors JancObjectCollection, but holds methods.
	/// </summary>
	class JancMethodCollection:ICollection {
		public JancMethod this[int index]{
			get{
				return (JancMethod)this.al[index];
			}
		}
		public JancMethod this[string name]{
			get{
				// When names repeat, the first method added wins; null means not found.
				foreach (JancMethod jm in this.al) if (jm.Name==name) return jm;
				return null;
			}
		}
		internal void Add(JancMethod obj){
			this.al.Add(obj);
		}
		public void CopyTo(Array array, int index) {
			this.al.CopyTo(array,index);
		}
		public bool IsSynchronized{
			get{
				return this.al.IsSynchronized;
			}
		}
		public int Count{
			get{
				return this.al.Count;
			}
		}
		public object SyncRoot{
			get{
				return this.al.SyncRoot;
			}
		}
		public IEnumerator GetEnumerator() {
			return this.al.GetEnumerator();
		}
		ArrayList al = new ArrayList();
	}
}
