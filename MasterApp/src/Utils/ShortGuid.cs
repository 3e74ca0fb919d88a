using System;

namespace MasterApp.Utils
{
    /// <summary>
    /// A Guid written as its 16 bytes in URL-safe base64, without the padding: 22 characters.
    /// </summary>
    public struct ShortGuid
    {
        private readonly string value;

        private ShortGuid(Guid guid)
        {
            value = Convert.ToBase64String(guid.ToByteArray()).Replace("/", "_").Replace("+", "-").Substring(0, 22);
        }

        public static ShortGuid NewGuid()
        {
            return new ShortGuid(Guid.NewGuid());
        }

        public static implicit operator string(ShortGuid shortGuid)
        {
            return shortGuid.value;
        }
    }
}
