/*
 * Serializes work per key over 64 shared monitors. Lock picks one monitor by the key's hash, waits
 * for it up to the timeout, and returns a Releaser that exits that monitor on Dispose. Unequal
 * keys whose hashes land in the same slot also wait on each other.
 */
using System;
using System.Threading;
namespace Factory {
	/// <summary>
	/// 按键的HashCode选取的锁。相同的键互相等待，不同的键一般不互相阻塞。
	/// </summary>
	sealed public class HashCodeLock {
		/// <summary>
		/// 全局共享的HashCode锁。
		/// </summary>
		public static readonly HashCodeLock GlobalLock = new HashCodeLock(30000);

		private object[] locks = new object[64];
		private int timeout;

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="timeout">取得锁的超时毫秒数</param>
		internal HashCodeLock(int timeout) {
			for (int i=0;i<locks.Length;i++) locks[i] = new object();
			this.timeout = timeout;
		}

		/// <summary>
		/// 取得键所对应的锁，返回的对象在Dispose时释放该锁。
		/// </summary>
		/// <param name="key">键</param>
		public IDisposable Lock(object key) {
			// The mask clears the sign bit so the index stays within 0..63. For example, a hash of
			// -1 becomes 0x7fffffff, whose remainder modulo 64 is 63.
			object o = locks[(key.GetHashCode() & 0x7fffffff) % locks.Length];
			if (!Monitor.TryEnter(o, timeout)) throw new HashCodeLockTimeoutException("取得HashCode锁超时:" + key);
			return new Releaser(o);
		}

		private sealed class Releaser : IDisposable {
			private object o;
			public Releaser(object o) {
				this.o = o;
			}
			public void Dispose() {
				Monitor.Exit(o);
			}
		}
	}
}
