/*
 * Wraps a BSON object id as its raw bytes, accepting only a non-null array of exactly 12 bytes.
 */
using Newtonsoft.Json.Utilities;
using System;

namespace Newtonsoft.Json.Bson
{
    public class BsonObjectId
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public byte[] Value { get; private set; }

        public BsonObjectId(byte[] value)
        {
            ValidationUtils.ArgumentNotNull(value, "value");

            if (value.Length != 12)
                throw new Exception("An ObjectId must be 12 bytes");

            // Stores the caller's array itself, not a copy.
            Value = value;
        }
    }
}
