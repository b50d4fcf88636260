/*
 * Keeps a table of member names mapped to client values. The table is built either from XML
 * children keyed by their "p" attribute or from an object's public instance fields and readable,
 * non-indexed properties. ChangeToType creates the target type and assigns each public member
 * whose name is in the table. FormatElement writes the table back as "i" children.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;
namespace Factory.Impl {
	class ClientComplex : ClientType {
		/// <summary>
		/// Only the object constructor sets this, so values parsed from XML have no enum shortcut
		/// and no tostring attribute.
		/// </summary>
		private object serverobj = null;
		private Hashtable ht = new Hashtable();
		/// <summary>
		/// Hashtable.Add throws when two children share the same "p" value.
		/// </summary>
		internal ClientComplex(XmlElement e) {
			foreach( XmlElement x in e.SelectNodes("*") )
				ht.Add(x.GetAttribute("p"), ClientType.ParseXmlElement(x));
		}
		internal ClientComplex(object o) {
			serverobj = o;
			Type t = o.GetType();
			foreach( FieldInfo fi in t.GetFields(BindingFlags.Instance|BindingFlags.Public) )
				ht.Add(fi.Name, ClientType.FromObject(fi.GetValue(o)));
			foreach( PropertyInfo pi in t.GetProperties(BindingFlags.Instance|BindingFlags.Public) ) {
				// Indexers are skipped because reading them needs arguments.
				if (pi.GetIndexParameters().Length>0) continue;
				if (!pi.CanRead) continue;
				ht.Add(pi.Name, ClientType.FromObject(pi.GetValue(o, new object[0])));
			}
		}
		protected internal override object ChangeToType(Type t) {
			if (t==null) throw new ArgumentNullException("t");
			object obj;
			if (t.IsValueType) {
				// For a value type obj holds a boxed default, so the SetValue calls below change
				// the box that is returned.
				obj = Activator.CreateInstance(t);
			} else {
				if (!t.IsSerializable) throw new Exception("不能从ClientComplex转换到:" + t.FullName + "\n该类型不是Serializable");
				// The constructor lookup finds only a public parameterless constructor.
				ConstructorInfo ci = t.GetConstructor(new Type[0]);
				if (ci==null) throw new Exception("不能从ClientComplex转换到:" + t.FullName + "\n该类型没有默认Constructor");
				obj = ci.Invoke(new object[0]);
			}
			foreach( FieldInfo fi in t.GetFields(BindingFlags.Instance|BindingFlags.Public) ) {
				// Members with no entry keep their default values, and table entries with no
				// matching member are ignored.
				if (!ht.Contains(fi.Name)) continue;
				fi.SetValue(obj, ((ClientType)ht[fi.Name]).ChangeToType(fi.FieldType));
			}
			foreach( PropertyInfo pi in t.GetProperties(BindingFlags.Instance|BindingFlags.Public) ) {
				if (!ht.Contains(pi.Name)) continue;
				if (pi.GetIndexParameters().Length>0) continue;
				// Read-only properties are skipped, so their data is lost on conversion.
				if (!pi.CanWrite) continue;
				pi.SetValue(obj, ((ClientType)ht[pi.Name]).ChangeToType(pi.PropertyType), new object[0]);
			}
			return obj;
		}
		protected internal override void FormatElement(XmlElement e) {
			if (e==null) throw new ArgumentNullException("e");
			if (serverobj!=null && serverobj.GetType().IsEnum) {
				// An enum is written as its name, which ClientString.ChangeToType can parse back
				// with Enum.Parse.
				new ClientString(serverobj.ToString()).FormatElement(e);
				return;
			}
			e.SetAttribute("type", "complex");
			if (serverobj!=null) e.SetAttribute("tostring", serverobj.ToString());
			// Hashtable key order is not defined, so the child order can vary; the "p" attribute
			// carries each name.
			foreach(string key in ht.Keys) {
				XmlElement xe = e.OwnerDocument.CreateElement("i");
				xe.SetAttribute("p", key);
				e.AppendChild(xe);
				((ClientType)ht[key]).FormatElement(xe);
			}
		}
	}
}
