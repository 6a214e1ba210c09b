/*
 * Stores a Hashtable as a serialized byte array and restores it.
 */
using System;
using System.Collections;
using DevExpress.Xpo.Metadata;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	public class HashtableValueConverter : ValueConverter
	{
		public override object ConvertToStorageType(object value)
		{
			return SerializationHelper.SerializeToByteArray(value);
		}

		public override object ConvertFromStorageType(object value)
		{
			// A null column yields an empty table, so a missing value reads as an empty table
			// rather than null.
			if (value == null)
				return new Hashtable();

			return SerializationHelper.DeserializeFromByteArray((byte[])value);
		}

		public override Type StorageType
		{
			get { return typeof(byte[]); }
		}
	}
}
