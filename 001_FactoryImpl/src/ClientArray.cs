/*
 * Holds an ordered list of client values and turns it into a one-dimensional array, an IList
 * object or XML. Items come from the child elements of an XML element or from the items of a
 * collection, each wrapped through ClientType. Conversion and output pass every item on to that
 * item's own ChangeToType or FormatElement.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;
namespace Factory.Impl {
	class ClientArray : ClientType {
		/// <summary>
		/// Items stay in source order, and that order decides the index of each item in the array
		/// or list that gets built.
		/// </summary>
		private ArrayList al = new ArrayList();
		internal ClientArray(XmlElement e) {
			foreach( XmlElement x in e.SelectNodes("*") )
				al.Add(ClientType.ParseXmlElement(x));
		}
		internal ClientArray(ICollection ic) {
			foreach( object o in ic )
				this.al.Add(ClientType.FromObject(o));
		}
		protected internal override object ChangeToType(Type t) {
			if (t==null) throw new ArgumentNullException("t");
			if (t.IsArray) {
				// Only one-dimensional arrays are accepted, so a target such as int[,] is refused.
				if (t.GetArrayRank()!=1) throw new Exception("不能从ClientArray转换到:" + t.FullName + "\n该类型.Rank > 1");
				Type elementType = t.GetElementType();
				// The array length is al.Count, so for string[] and three items a three-slot
				// string array is created and each item is converted to string.
				Array array = Array.CreateInstance(elementType, this.al.Count);
				for (int i=0;i<this.al.Count;++i) array.SetValue(((ClientType)this.al[i]).ChangeToType(elementType), i);
				return array;
			} else if (typeof(IList).IsAssignableFrom(t)) {
				// The item type comes from the int indexer, not from a generic argument.
				Type itemType = ClientArray.GetIListItemType(t);
				if (itemType==null) throw new Exception("不能从ClientArray转换到:" + t.FullName + "\n" + t.FullName + "没有默认属性或默认属性不是Item");
				// ArrayList's indexer returns object, so ArrayList itself is refused here.
				if (itemType==typeof(object)) throw new Exception("不能从ClientArray转换到:" + t.FullName + "\n" + t.FullName + "的默认属性为object，无法反序列化成员信息");
				// The list type needs a public parameterless constructor, or
				// Activator.CreateInstance throws.
				IList list = (IList)Activator.CreateInstance(t);
				for (int i=0;i<this.al.Count;++i) list.Add(((ClientType)this.al[i]).ChangeToType(itemType));
				return list;
			} else throw new Exception("不能从ClientArray转换到:" + t.FullName + "\n该类型不是Array，也不是IList");
		}
		private static Type GetIListItemType(Type t) {
			PropertyInfo pi = t.GetProperty("Item", new Type[]{typeof(int)});
			if (pi==null) return null;
			return pi.PropertyType;
		}
		protected internal override void FormatElement(XmlElement e) {
			if (e==null) throw new ArgumentNullException("e");
			e.SetAttribute("type", "array");
			foreach(ClientType ct in this.al) {
				// Each item becomes an "i" child in list order, with no index attribute.
				XmlElement xe = e.OwnerDocument.CreateElement("i");
				e.AppendChild(xe);
				ct.FormatElement(xe);
			}
		}
	}
}
