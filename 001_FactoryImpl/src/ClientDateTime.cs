using System;
using System.Xml;
namespace Factory.Impl {
	class ClientDateTime : ClientType {
		private DateTime v;
		internal ClientDateTime(XmlElement e) {
			// The text is milliseconds past the Unix epoch (UTC), shown in local time. "86400000" means
			// one day later, and FormatElement reverses this.
			this.v = (new DateTime(1970,1,1) + TimeSpan.FromMilliseconds(double.Parse(e.InnerText))).ToLocalTime();
		}
		internal ClientDateTime(DateTime dt) {
			this.v=dt;
		}
		protected internal override object ChangeToType(Type t) {
			if (t==null) throw new ArgumentNullException("t");
			return Convert.ChangeType(this.v, t);
		}
		protected internal override void FormatElement(XmlElement e) {
			if (e==null) throw new ArgumentNullException("e");
			e.SetAttribute("type", "datetime");
			e.InnerText = (this.v.ToUniversalTime()-new DateTime(1970,1,1)).TotalMilliseconds.ToString();
		}
	}
}
