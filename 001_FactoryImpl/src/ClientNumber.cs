/*
 * Wraps a double that is read from XML text, converted with Convert.ChangeType or written back as
 * text.
 */
using System;
using System.Xml;
namespace Factory.Impl {
	class ClientNumber : ClientType {
		private double v;
		internal ClientNumber(XmlElement e) {
			this.v = double.Parse(e.InnerText);
		}
		internal ClientNumber(double d) {
			this.v=d;
		}
		protected internal override object ChangeToType(Type t) {
			if (t==null) throw new ArgumentNullException("t");
			// Integer targets round to even, so 2.5 becomes 2 for int.
			return Convert.ChangeType(this.v, t);
		}
		protected internal override void FormatElement(XmlElement e) {
			if (e==null) throw new ArgumentNullException("e");
			e.SetAttribute("type", "number");
			e.InnerText = this.v.ToString();
		}
	}
}
