using System;
namespace Factory {
	/// <summary>
	/// 尝试取得HashCode锁时的超时异常。
	/// </summary>
	sealed public class HashCodeLockTimeoutException : Exception {
		/// <summary>
		/// 构造函数。初始化一个异常信息文本。
		/// </summary>
		/// <param name="msg">异常信息文本</param>
		public HashCodeLockTimeoutException(string msg) : base(msg) {}
	}
}
