/*
 * Wraps a string value that is read from XML, converted to enums or other types, or written back
 * as text.
 */
using System;
using System.Xml;
namespace Factory.Impl {
	class ClientString : ClientType {
		private string v;
		internal ClientString(XmlElement e) {
			this.v = e.InnerText;
		}
		internal ClientString(string s) {
			this.v=s;
		}
		protected internal override object ChangeToType(Type t) {
			if (t==null) throw new ArgumentNullException("t");
			// Enum names are matched without regard to case, so "red" fits a member named Red.
			if (t.IsEnum) return Enum.Parse(t, v, true);
			return Convert.ChangeType(this.v, t);
		}
		protected internal override void FormatElement(XmlElement e) {
			if (e==null) throw new ArgumentNullException("e");
			e.SetAttribute("type", "string");
			e.InnerText = v;
		}
	}
}
