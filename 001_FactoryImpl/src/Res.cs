/*
 * Supplies the JScript client library that ScriptHandler emits ahead of the per-object
 * declarations. zentanexjancobjectbuilder takes a service URL, an object name and method names,
 * and returns a function object with one property per method. A call serializes its arguments into
 * arg elements under janc/request and encodes that XML into the janclexml header, next to
 * jancobject and jancmethod. It then sends a GET with type=invoke and a random query value, so no
 * cached reply is reused. The XML and HTTP objects come from ActiveXObject, trying the MSXML2
 * ProgIDs before the Microsoft ones.
 */
namespace Factory.Impl
{
	class Res
	{
		/// <summary>
		/// Serialization keeps the type names boolean, number and string, and sends a Date as
		/// datetime milliseconds. Arrays become array with one i child per item; plain objects
		/// become complex, with each non-function property in an i child named by p. Null becomes
		/// null, and anything else becomes undefined. Every object visited is remembered for the
		/// whole call, so meeting one again, even through two separate properties, throws the
		/// reference-cycle error.
		/// </summary>
		public static string ScriptContent
		{
			// Calling a method property directly is synchronous and returns the result.
			// Method.CreateCall(func, errhandler) returns an asynchronous Call that allows one
			// request in flight and throws if started again before the reply. At readyState 4 it
			// clears that flag, parses the reply and calls func(result, Call). A parse error goes
			// to errhandler, or is rethrown if there is none. An error thrown by func itself is
			// always rethrown, because the handler is cleared before func runs.
			get
			{
				// ZentanexEncode must stay in step with InvokeHandler.ZentanexDecode. A character
				// below 256 followed by another is packed into one three-character group, low byte
				// first. A lone byte takes two f2 characters. A code unit of 256 or more takes an
				// f1 character and two u64 characters.
				return @"

//<script>
var zentanexjancobjectbuilder=function(url,objectname,methods)
{
	var undefinedValue;
	
	var u64='ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/';
	var f1=u64.substr(0,16);
	var f2=u64.substr(16,16);
	var f3=u64.substr(32,16);

	function CreateXMLDOM()
	{
		try{
			return new ActiveXObject('MSXML2.DOMDocument');
		}catch(x){}
		try{
			return new ActiveXObject('Microsoft.XMLDOM');
		}catch(x){}
		throw(new Error(-1,'不能创建XMLDOM'));
	}
	function CreateXMLHTTP()
	{
		try{
			return new ActiveXObject('MSXML2.XMLHTTP');
		}catch(x){}
		try{
			return new ActiveXObject('Microsoft.XMLHTTP');
		}catch(x){}
		throw(new Error(-1,'不能创建XMLHTTP'));
	}
	function ZentanexEncode(str)
	{
		var res='';
		var len=str.length;
		for(var i=0;i<len;i++)
		{
			var cc=str.charCodeAt(i);
			if(cc<256)
			{
				if(i+1<len)
				{
					var ccnext=str.charCodeAt(i+1);
					if(ccnext<256)
					{
						i++;
						cc+=ccnext*256;
						res+=f3.charAt(cc%16)+u64.charAt((cc>>4)%64)+u64.charAt((cc>>10)%64);
						continue;
					}
				}
				res+=f2.charAt(cc%16)+f2.charAt(cc>>4);
			}
			else
			{
				res+=f1.charAt(cc%16)+u64.charAt((cc>>4)%64)+u64.charAt((cc>>10)%64);
			}
		}
		return res;
	}
	function CodeEncode(str)
	{
		var res='';
		for(var i=0;i<str.length;i++)
		{
			var c=str.charCodeAt(i).toString(16);
			while(c.length<4)c='0'+c;
			res+='\\u'+c;
		}
		return res;
	}
	function MakeToString(obj,str)
	{
		if(str==null||str=='null')return;
		obj.toString=new Function('','return \''+CodeEncode(str+'')+'\';');
	}
	function SerializeToElement(e,obj)
	{
		var parsedObjs=[];
		return Serialize(obj,e);
		function Serialize(o,e)
		{
			with(new Enumerator(parsedObjs))
			for(;!atEnd();moveNext())
				if(item()==o)
					throw(new Error(-1,'SerializeToElement中检测到引用循环'));
			switch(typeof(o))
			{
			case 'boolean':
			case 'number':
			case 'string':
				e.setAttribute('type',typeof(o));
				e.text=o;
				return;
			case 'object':
				if(o==null)
				{
					e.setAttribute('type','null');
					return;
				}
				parsedObjs[parsedObjs.length]=o;
				switch(o.constructor)
				{
				case Number:
					e.setAttribute('type','number');
					e.text=o.valueOf();
					return;
				case Boolean:
					e.setAttribute('type','boolean');
					e.text=o?'True':'False';
					return;
				case String:
					e.setAttribute('type','string');
					e.text=o.valueOf();
					return;
				case Object:
					e.setAttribute('type','complex');
					for(var ppt in o)
					{
						var ov=o[ppt];
						if(typeof(ov)=='function')
							continue;
						var enew=e.ownerDocument.createElement('i');
						enew.setAttribute('p',ppt);
						e.appendChild(enew);
						Serialize(ov,enew);
					}
					return;
				case Array:
					e.setAttribute('type','array');
					for(var i=0;i<o.length;i++)
					{
						var item=o[i];
						var enew=e.ownerDocument.createElement('i');
						e.appendChild(enew);
						Serialize(item,enew);
					}
					return;
				case Date:
					e.setAttribute('type','datetime');
					e.text=o.getTime();
					return;
				default:
					e.setAttribute('type','undefined');
					return;
			}
			default:
				e.setAttribute('type','undefined');
				return;
			}
		}
	}
	function DeserializeElement(e)
	{
		switch(e.getAttribute('type'))
		{
		case 'string':
			return e.text;
		case 'boolean':
			return e.text=='True'||e.text=='true'||e.text=='1'||e.text=='-1';
		case 'number':
			return parseFloat(e.text);
		case 'datetime':
			return new Date(parseInt(e.text));
		case 'array':
			var arr=new Array();
			with(new Enumerator(e.selectNodes('*')))
			for(;!atEnd();moveNext())
			{
				arr[arr.length]=DeserializeElement(item());
			}
			return arr;
		case 'complex':
			var obj=new Object();
			var str=e.getAttribute('tostring');
			if(str!=null)MakeToString(obj,str);
			with(new Enumerator(e.selectNodes('*')))
			for(;!atEnd();moveNext())
			{
				obj[item().getAttribute('p')]=DeserializeElement(item());
			}
			return obj;
		case 'null':
			return null;
		case 'undefined':
			return undefinedValue;
		default:
			throw(new Error(-1,'未知的type:'+e.getAttribute('type')));
		}
	}
	
	return CreateObject();
	function CreateObject()
	{
		function TheObject()
		{
		}
		with(new Enumerator(methods))
		for(;!atEnd();moveNext())
			TheObject[item()]=CreateMethod(item());
			
		return TheObject;
		function CreateMethod(methodname)
		{
			return Method;
			function Method()
			{
				return InvokeSync(Method.arguments);
			}
			function Method.GetObject()
			{
				return TheObject;
			}
			function Method.CreateCall(func,errhandler)
			{
				var calling=false;
				var xhrequest=null;
				
				if(typeof(func)!='function')
					throw(new Error(-1,'CreateCall的参数必须是function类型'));
				Call.Execute=Call;
				return Call;
				function Call()
				{
					return InvokeAsync(Call.arguments);
				}
				function Call.GetMethod()
				{
					return Method;
				}
				function Call.Invoke(args)
				{
					return InvokeAsync(args);
				}
				function InvokeAsync(args)
				{
					if(calling)
						throw(new Error(-1,'Call对象已经调用，在结果返回前不能调用第二次'));
					calling=true;
					xhrequest=SendXMLHTTP(args,true);
					xhrequest.onreadystatechange=xhrequest_onreadystatechange;
					return Call;
				}
				function xhrequest_onreadystatechange()
				{
					if(xhrequest==null)return;
					if(xhrequest.readyState!=4)
						return;
					var xh=xhrequest;
					xhrequest=null;
					calling=false;
					var handler=errhandler;
					try
					{
						var res=ParseResponse(xh);
						handler=null;
						func(res,Call);
					}
					catch(x)
					{
						if(handler)
							handler(x,Call);
						else
							throw(x);
					}
				}
			}
			function InvokeSync(args)
			{
				return ParseResponse(SendXMLHTTP(args,false));
			}
			function SendXMLHTTP(args,async)
			{
				var xd=CreateXMLDOM();
				xd.loadXML('<janc><request/></janc>');
				var xe=xd.documentElement.firstChild;
				for(var i=0;i<args.length;i++)
				{
					var e=xd.createElement('arg');
					SerializeToElement(e,args[i]);
					xe.appendChild(e);
				}
				var str=ZentanexEncode(xd.xml);
				var xh=CreateXMLHTTP();
				xh.open('GET',url+'?type=invoke&rand='+new Date().getTime()+'-'+Math.random(),async);
				xh.setRequestHeader('jancobject',objectname);
				xh.setRequestHeader('jancmethod',methodname);
				xh.setRequestHeader('janclexml',str);
				xh.send();
				return xh;
			}
			function ParseResponse(xh)
			{
				if(xh.status!=200)
					throw(new Error(xh.status,'网络错误:'+xh.status+':'+xh.statusText+':\n'+xh.responseText));
				var xd=CreateXMLDOM();
				xd.load(xh.responseXML);
				if(xd.parseError.errorCode)
					throw(new Error(-1,'Response分析错误:'+xd.parseError.reason+':\n'+xh.responseText));
				var resElement=xd.documentElement.selectNodes('*').item(0);
				if(resElement.tagName=='exception')
				{
					var er=new Error(-1,'');
					er.type=resElement.getAttribute('type');
					er.message=resElement.getAttribute('message');
					er.stacktrace=resElement.getAttribute('stacktrace');
					er.description='服务器'+er.type+':\n'+resElement.text;
					throw(er);
				}
				else if(resElement.tagName=='response')
				{
					return DeserializeElement(resElement);
				}
				else
					throw(new Error(-1,'无法解析的XML:\n'+xd.xml));
			}
		}
	}
}
//</script>



";
			}
		}
	}
}
