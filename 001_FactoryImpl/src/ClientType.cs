/*
 * Converts between the typed XML elements of the protocol and .NET values. ParseXmlElement picks a
 * subclass from the element's type attribute, and ChangeToType then turns it into a method
 * parameter. In the other direction, FromObject picks a subclass from a runtime value, and
 * FormatElement writes it into a reply element.
 */
using System;
using System.Collections;
using System.Xml;

namespace Factory.Impl
{
	abstract class ClientType
	{
		protected internal abstract object ChangeToType(Type t);

		protected internal abstract void FormatElement(XmlElement e);

		public static ClientType ParseXmlElement(XmlElement e)
		{
			if(e==null)
				throw(new ArgumentNullException("e"));
			if(!e.HasAttribute("type"))
				throw(new Exception("element.@type 没有定义"));
			switch(e.GetAttribute("type"))
			{
			case "undefined":
				return new ClientNull();
			case "null":
				return new ClientNull();
			case "boolean":
				return new ClientBoolean(e);
			case "number":
				return new ClientNumber(e);
			case "string":
				return new ClientString(e);
			case "datetime":
				return new ClientDateTime(e);
			case "array":
				return new ClientArray(e);
			case "complex":
				return new ClientComplex(e);
			default:
				throw(new Exception("unknown @type : "+e.GetAttribute("type")));
			}
		}

		public static ClientType FromObject(object obj)
		{
			if(obj==null)
				return new ClientNull();

			Type t=obj.GetType();
			if(t==typeof(string))
				return new ClientString((string)obj);
			if(t==typeof(bool))
				return new ClientBoolean((bool)obj);
			if(t==typeof(DateTime))
				return new ClientDateTime((DateTime)obj);

			// Enums are checked before IConvertible, because they implement it and would otherwise
			// become numbers.
			if(t.IsEnum)
				return new ClientComplex(obj);

			if(obj is IConvertible)
			{
				try
				{
					double d=((IConvertible)obj).ToDouble(null);
					return new ClientNumber(d);
				}
				catch{}
			}
			// Collections are tested first, so FromIEnum copies only sequences that are not
			// ICollection.
			if(obj is ICollection)
				return new ClientArray((ICollection)obj);
			if(obj is IEnumerable || obj is IEnumerator)
				return FromIEnum(obj);
			return new ClientComplex(obj);
		}

		private static ClientType FromIEnum(object obj)
		{
			ArrayList al=new ArrayList();
			// An IEnumerator is read onward from its current position, so the caller's enumerator
			// ends up at its end.
			IEnumerator en=obj is IEnumerable?((IEnumerable)obj).GetEnumerator():(IEnumerator)obj;
			while(en.MoveNext())
				al.Add(en.Current);
			return new ClientArray(al);
		}
	}
}
