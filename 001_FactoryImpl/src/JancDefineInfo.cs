using System;

namespace Factory.Impl
{
	/// <summary>
	/// Pairs a parsed definition with the write time of its file at load, so a change to the file
	/// can be detected.
	/// </summary>
	class JancDefineInfo
	{
		private JancDefine define;
		private DateTime filedt;

		public JancDefineInfo(JancDefine d,DateTime dt)
		{
			define=d;
			filedt=dt;
		}

		public JancDefine Define
		{
			get{return define;}
		}
		public DateTime FileDateTime
		{
			get{return filedt;}
		}
	}
}
