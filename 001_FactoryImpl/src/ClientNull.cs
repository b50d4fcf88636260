/*
 * The null value of the reply protocol: it converts to null for any parameter type and writes
 * type="null".
 */
using System;
using System.Xml;

namespace Factory.Impl
{
	class ClientNull:ClientType
	{
		public ClientNull()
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
			e.SetAttribute("type","null");
		}
	}
}
