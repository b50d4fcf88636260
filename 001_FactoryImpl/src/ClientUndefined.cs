/*
 * The no-value marker of the reply protocol: InvokeHandler returns it for void methods, it
 * converts to null, and it writes type="undefined".
 */
using System;
using System.Xml;

namespace Factory.Impl
{
	class ClientUndefined:ClientType
	{
		public ClientUndefined()
		{
		}

		protected internal override object ChangeToType(Type t)
		{
			return null;
		}

		protected internal override void FormatElement(XmlElement e)
		{
			if(e==null)
				throw(new ArgumentNullException("e"));
			e.SetAttribute("type","undefined");
		}
	}
}
