/*
 * Calls the library directly, without the host. The tests cover ClientType parsing of arguments
 * and formatting of results, InvokeHandler's private request decoding, CachedJanc definition
 * parsing and HashCodeLock contention. Fixtures and Pair are the targets these tests resolve
 * methods on and convert values to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Xml;
using Factory;
using Factory.Impl;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each method has a shape that a definition must accept or refuse: Gen is an iterator, WithOut
	/// has an out parameter, and Twice is overloaded.
	/// </summary>
	public static class Fixtures
	{
		public static IEnumerable Gen(){ yield return 1; yield return "x"; }
		public static void WithOut(out int x){ x=0; }
		public static int Twice(int a){ return a; }
		public static int Twice(string a){ return 0; }
	}

	/// <summary>
	/// Pair mixes a public field A with a property B, so both kinds of member are exercised by
	/// complex conversion and by formatting.
	/// </summary>
	[Serializable]
	public class Pair
	{
		public int A;
		public string B{ get; set; }
	}

	public class ConversionTests
	{
		static ClientType Parse(string xml)
		{
			XmlDocument d=new XmlDocument();
			d.LoadXml(xml);
			return ClientType.ParseXmlElement(d.DocumentElement);
		}

		/// <summary>
		/// Formats into a fresh &lt;response/&gt; element and returns its outer XML, so the
		/// expected strings include the element's own attributes.
		/// </summary>
		static string Format(object o)
		{
			XmlDocument d=new XmlDocument();
			d.LoadXml("<response/>");
			ClientType.FromObject(o).FormatElement(d.DocumentElement);
			return d.DocumentElement.OuterXml;
		}

		[Fact]
		public void ScalarsParseToTheParameterType()
		{
			Assert.Null(Parse("<arg type='undefined'/>").ChangeToType(typeof(int?)));
			Assert.Null(Parse("<arg type='null'/>").ChangeToType(typeof(string)));
			// The boolean text "-1" converts to true. The text "yes" already fails while parsing,
			// before any conversion.
			Assert.Equal(true,Parse("<arg type='boolean'>-1</arg>").ChangeToType(typeof(bool)));
			Assert.Throws<ArgumentException>(()=>Parse("<arg type='boolean'>yes</arg>"));
			Assert.Equal(2.5f,Parse("<arg type='number'>2.5</arg>").ChangeToType(typeof(float)));
			Assert.Equal(DayOfWeek.Monday,Parse("<arg type='string'>monday</arg>").ChangeToType(typeof(DayOfWeek)));
			// A datetime value counts milliseconds from the Unix epoch, and 86400000 ms is exactly
			// one day. The result is in local time.
			Assert.Equal(new DateTime(1970,1,1).ToLocalTime().AddDays(1),Parse("<arg type='datetime'>86400000</arg>").ChangeToType(typeof(DateTime)));
			// 2024-07-01 00:00 UTC lies in summer time in the test run's zone (test.runsettings).
			Assert.Equal(new DateTime(2024,7,1),((DateTime)Parse("<arg type='datetime'>1719792000000</arg>").ChangeToType(typeof(DateTime))).ToUniversalTime());
			// Assert.Throws matches the exact type, so an unknown type and a missing type must
			// each raise a plain Exception.
			Assert.Throws<Exception>(()=>Parse("<arg type='function'/>"));
			Assert.Throws<Exception>(()=>Parse("<arg/>"));
		}

		[Fact]
		public void ArraysAndComplexParseIntoTheirTargets()
		{
			ClientType array=Parse("<arg type='array'><i type='number'>1</i><i type='string'>2</i></arg>");
			// The string item "2" converts to int along with the number 1. ArrayList, a
			// two-dimensional array and string are refused as targets.
			Assert.Equal(new int[]{1,2},array.ChangeToType(typeof(int[])));
			Assert.Equal(new List<int>{1,2},array.ChangeToType(typeof(List<int>)));
			Assert.Throws<Exception>(()=>array.ChangeToType(typeof(ArrayList)));
			Assert.Throws<Exception>(()=>array.ChangeToType(typeof(int[,])));
			Assert.Throws<Exception>(()=>array.ChangeToType(typeof(string)));

			// Pair has no member C, yet the conversion still succeeds and fills in A and B.
			ClientType complex=Parse("<arg type='complex'><i p='A' type='number'>3</i><i p='B' type='string'>b</i><i p='C' type='null'/></arg>");
			Pair p=(Pair)complex.ChangeToType(typeof(Pair));
			Assert.Equal(3,p.A);
			Assert.Equal("b",p.B);
			// Fixtures is a static class, so it cannot be built from a complex value.
			Assert.Throws<Exception>(()=>complex.ChangeToType(typeof(Fixtures)));
		}

		[Fact]
		public void ResultsFormatByTheirType()
		{
			Assert.Equal("<response type=\"null\" />",Format(null));
			// A long is formatted as a number. The enum on the next line is formatted by its name,
			// and a char becomes a complex value carrying only its tostring text.
			Assert.Equal("<response type=\"number\">1024</response>",Format(1024L));
			Assert.Equal("<response type=\"boolean\">False</response>",Format(false));
			Assert.Equal("<response type=\"string\">Monday</response>",Format(DayOfWeek.Monday));
			Assert.Equal("<response type=\"datetime\">86400000</response>",Format(new DateTime(1970,1,1).ToLocalTime().AddDays(1)));
			Assert.Equal("<response type=\"datetime\">1719792000000</response>",Format(new DateTime(2024,7,1).ToLocalTime()));
			Assert.Equal("<response type=\"complex\" tostring=\"a\" />",Format('a'));
			Assert.Equal("<response type=\"array\"><i type=\"number\">1</i><i type=\"string\">x</i></response>",Format(new object[]{1,"x"}));
			// An iterator that is not an array is still enumerated and formatted as an array.
			Assert.Equal("<response type=\"array\"><i type=\"number\">1</i><i type=\"string\">x</i></response>",Format(Fixtures.Gen()));
			string pair=Format(new Pair{A=1,B="b"});
			Assert.StartsWith("<response type=\"complex\" tostring=\"Tests.Pair\">",pair);
			Assert.Contains("<i p=\"A\" type=\"number\">1</i>",pair);
			Assert.Contains("<i p=\"B\" type=\"string\">b</i>",pair);
		}

		[Fact]
		public void RequestDecodingReadsAllThreeForms()
		{
			MethodInfo decode=typeof(InvokeHandler).GetMethod("ZentanexDecode",BindingFlags.NonPublic|BindingFlags.Static);
			// "hmY" is the byte pair "ab", "RU" the lone byte "A", "NiT" the code unit 0x4E2D.
			Assert.Equal("abA\u4E2D",decode.Invoke(null,new object[]{"hmYRUNiT"}));
		}
	}

	public class DefinitionTests
	{
		static JancDefine Parse(string xml)
		{
			XmlDocument d=new XmlDocument();
			d.LoadXml(xml);
			return CachedJanc.ParseXmlDocument(d);
		}

		static JancDefine ParseMethod(string attributes)
		{
			return Parse("<janc><object name='O'><method "+attributes+"/></object></janc>");
		}

		[Fact]
		public void SessionValuesPickTheSessionType()
		{
			// A missing session attribute means Requires, and "Yes" shows the values are read
			// without regard to case. The enum name "requires" itself is rejected.
			Assert.Equal(JancDefineSessionType.Requires,Parse("<janc/>").SessionType);
			Assert.Equal(JancDefineSessionType.Requires,Parse("<janc session='Yes'/>").SessionType);
			Assert.Equal(JancDefineSessionType.None,Parse("<janc session='off'/>").SessionType);
			Assert.Equal(JancDefineSessionType.ReadOnly,Parse("<janc session='readonly'/>").SessionType);
			Assert.Throws<Exception>(()=>Parse("<janc session='requires'/>"));
			Assert.Throws<JancParseException>(()=>Parse("<root/>"));
		}

		[Fact]
		public void MethodsResolveOrAreRefused()
		{
			// internalName binds the client-facing name Call to the CLR method Gen. Lookups go by
			// the client name, and an unknown name yields null rather than an exception.
			JancDefine jd=ParseMethod("name='Call' internalName='Gen' type='Tests.Fixtures' assembly='Tests'");
			Assert.Equal("Gen",jd.Objects["O"].Methods["Call"].Method.Name);
			Assert.Null(jd.Objects["Other"]);
			Assert.Null(jd.Objects["O"].Methods["Gen"]);
			Assert.Throws<JancParseException>(()=>Parse("<janc><object/></janc>"));
			Assert.Throws<JancParseException>(()=>Parse("<janc><object name='O'><call/></object></janc>"));
			// Parsing refuses a method with no type, a method that does not exist, and a method
			// with an out parameter.
			Assert.Throws<JancParseException>(()=>ParseMethod("name='Gen' assembly='Tests'"));
			Assert.Throws<JancParseException>(()=>ParseMethod("name='Gone' type='Tests.Fixtures' assembly='Tests'"));
			Assert.Throws<JancParseException>(()=>ParseMethod("name='WithOut' type='Tests.Fixtures' assembly='Tests'"));
			// For the overloaded Twice, the reflection lookup's AmbiguousMatchException propagates
			// unwrapped instead of becoming a JancParseException.
			Assert.Throws<AmbiguousMatchException>(()=>ParseMethod("name='Twice' type='Tests.Fixtures' assembly='Tests'"));
		}
	}

	public class HashCodeLockTests
	{
		/// <summary>
		/// Monitors are reentrant, so a second Lock only contends when it comes from another
		/// thread. This helper runs the action there and returns whatever it threw.
		/// </summary>
		static Exception OnOtherThread(Action a)
		{
			Exception e=null;
			Thread t=new Thread(()=>{ try{ a(); } catch(Exception x){ e=x; } });
			t.Start();
			t.Join();
			return e;
		}

		[Fact]
		public void LockTimesOutOnlyForAHeldKey()
		{
			HashCodeLock l=new HashCodeLock(100);
			IDisposable held=l.Lock(1);
			Assert.IsType<HashCodeLockTimeoutException>(OnOtherThread(()=>l.Lock(1)));
			// An Int32's hash is its value, so key 2 takes slot 2 and does not wait on key 1's
			// slot.
			Assert.Null(OnOtherThread(()=>l.Lock(2).Dispose()));
			held.Dispose();
			Assert.Null(OnOtherThread(()=>l.Lock(1).Dispose()));
		}
	}
}
