/*
 * Exception raised when a definition's XML or its reflected methods are invalid.
 */
using System;
namespace Factory.Impl {
	class JancParseException : Exception{
		public JancParseException(string Message):base(Message){}
		public JancParseException(string Message, Exception innerException):base(Message,innerException){}
	}
}
