/*
 * Each get or set locks on its own, so a read followed by a write is not one atomic step.
 */
namespace ValnoRa.Base.ComponentModel
{
	public class ThreadSafeValue<T>
	{
		private T value;
		private readonly object syncObject = new object();

		public ThreadSafeValue(T value)
		{
			this.value = value;
		}

		public ThreadSafeValue() : this(default(T))
		{
		}

		public T Value
		{
			get
			{
				lock (syncObject)
				{
					return value;
				}
			}
			set
			{
				lock (syncObject)
				{
					this.value = value;
				}
			}
		}
	}
}
