/*
 * Wraps a bool that is read from XML text, converted with Convert.ChangeType or written back as
 * XML.
 */
using System;
using System.Xml;
namespace Factory.Impl {
	class ClientBoolean : ClientType {
		private bool v;
		internal ClientBoolean(XmlElement e) {
			// Matching ignores case, and "-1" counts as true; any other text, empty included,
			// throws.
			switch (e.InnerText.ToLower()) {
				case "true":
				case "1":
				case "-1":
					v=true;
					return;
				case "false":
				case "0":
					v=false;
					return;
			}
			throw new ArgumentException("非法的boolean表达式:" + e.InnerText);
		}
		internal ClientBoolean(bool b) {
			this.v=b;
		}
		protected internal override object ChangeToType(Type t) {
			if (t==null) throw new ArgumentNullException("t");
			return Convert.ChangeType(this.v, t);
		}
		protected internal override void FormatElement(XmlElement e) {
			if (e==null) throw new ArgumentNullException("e");
			e.SetAttribute("type", "boolean");
			// bool.ToString gives "True" or "False", and the constructor accepts both once they
			// are lowercased.
			e.InnerText = this.v.ToString();
		}
	}
}
