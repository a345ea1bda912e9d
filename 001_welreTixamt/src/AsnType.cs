using System;

namespace welreTix.amt
{
    /// <summary>
    /// ASN.1, aka ISO 8825-1 / ITU-T X.690 (ITU-T is the acronym for the International Telecommunication Union (ITU) Telecommunication Standardization Sector (TSS))
    ///
    /// ASN.1 <https://asn1.io/>
    /// https://de.wikipedia.org/wiki/Abstract_Syntax_Notation.1
    ///
    /// Definite Length Method
    /// Tag, Length, Octets
    /// tag: to identify tpe of data
    /// lenght: specifying how long the value is
    /// value: the actual value its self
    /// 
    /// Tag
    /// 1 -- Bool
    /// 2 -- Integer
    /// 3 -- Bit string
    /// 4 -- Octet string
    /// 5 -- Null
    /// 6 -- ObjectDescriptor
    /// 16 -- Sequence
   /// </summary>
    public class AsnType
    {
        //Local attributes
        private bool m_raw;
        private byte[] m_tag;
        private byte[] m_length;
        private byte[] m_octets;
        /// <summary>
        /// A single zero byte, used as the length when there are no octets.
        /// </summary>
        private byte[] ZERO = new byte[1];
        private byte[] EMPTY = new byte[0];

        /// <summary>
        /// Constructor, raw is false
        /// </summary>
        /// <param name="tag">Tag to use</param>
        /// <param name="octet">Value as a single byte</param>
        public AsnType(byte tag, byte octet)
        {
            m_raw = false;
            m_tag = new byte[] { tag };
            m_octets = new byte[] { octet };
        }

        /// <summary>
        /// Constructor, raw is false
        /// </summary>
        /// <param name="tag">Tag to use</param>
        /// <param name="octets">Value as a byte array</param>
        public AsnType(byte tag, byte[] octets)
        {
            m_raw = false;
            m_tag = new byte[] { tag };
            m_octets = octets;
        }

        /// <summary>
        /// With the Raw you just define it as true or false
        /// </summary>
        /// <value>
        /// <c>true</c> if raw; otherwise, <c>false</c>.
        /// </value>
        /// 
        private bool Raw
        {
            get
            {
                return m_raw;
            }

            set
            {
                m_raw = value;
            }
        }

        /// <summary>
        /// Gets the tag, empty if null
        /// </summary>
        public byte[] Tag
        {
            get
            {
                if (m_tag != null)
                    return m_tag;
                else
                    return EMPTY;
            }
        }

        /// <summary>
        /// Gets the length
        /// </summary>
        public byte[] Length
        {
            get
            {
                // Stays empty until GetBytes has computed the length.
                if (m_length != null)
                    return m_length;
                else
                    return EMPTY;
            }
        }

        /// <summary>
        /// Gets or sets the octets
        /// </summary>
        public byte[] Octets
        {
            get
            {
                if (m_octets != null)
                    return m_octets;
                else
                    return EMPTY;
            }
            set
            {
                m_octets = value;
            }
        }

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <returns>The bytes</returns>
        public byte[] GetBytes()
        {
            if (m_raw)
            {
                return Concatenate(new byte[][] { m_tag, m_length, m_octets });
            }

            // Recomputed on every call, so the length follows any octets assigned through Octets
            // since the last call.
            this.SetLength();
            // Tag 5 is written as tag followed by the octets only, with no length bytes, even if
            // octets are present.
            if (5 == m_tag[0])
            {
                return Concatenate(new byte[][] { m_tag, m_octets });
            }
            else
            {
                return Concatenate(new byte[][] { m_tag, m_length, m_octets });
            }
        }

        /// <summary>
        /// Length in X.690 definite form: below 128 one byte holds the length, otherwise 0x80 plus
        /// the count of length bytes comes first, then the length high byte first. E.g. 300 octets
        /// give 130, 1, 44.
        /// </summary>
        private void SetLength()
        {
            byte[] length;

            // Checked before the tag, so null octets always get a single zero length byte.
            if (m_octets == null)
            {
                m_length = ZERO;
            }
            //If just tag (else if)
            else if (5 == m_tag[0])
            {
                m_length = EMPTY;
            }
            //If length is less than 128
            else if (m_octets.Length < 128)
            {
                length = new byte[1];
                length[0] = (byte)m_octets.Length;
                m_length = length;
            }
            //If length is less than or equal to 255
            else if (m_octets.Length <= 255)
            {
                length = new byte[2];
                length[0] = 129;
                length[1] = (byte)(m_octets.Length & 255);
                m_length = length;
            }
            //If length is less than or equal to 65535
            else if (m_octets.Length <= 65535)
            {
                length = new byte[3];
                length[0] = 130;
                length[1] = (byte)((m_octets.Length & 65280) >> 8);
                length[2] = (byte)(m_octets.Length & 255);
                m_length = length;
            }
            //If length is less than or equal to 16777215
            else if (m_octets.Length <= 16777215)
            {
                length = new byte[4];
                length[0] = 131;
                length[1] = (byte)((m_octets.Length & 16711680) >> 16);
                length[2] = (byte)((m_octets.Length & 65280) >> 8);
                length[3] = (byte)(m_octets.Length & 255);
                m_length = length;
            }
            //Else
            else
            {
                length = new byte[5];
                length[0] = 132;
                length[1] = (byte)((m_octets.Length & 4278190080L) >> 24);
                length[2] = (byte)((m_octets.Length & 16711680) >> 16);
                length[3] = (byte)((m_octets.Length & 65280) >> 8);
                length[4] = (byte)(m_octets.Length & 255);
                m_length = length;
            }
        }

        /// <summary>
        /// Checks if empty
        /// </summary>
        /// <returns><c>true</c>, if empty, <c>false</c> otherwise.</returns>
        /// <param name="arrays">Array to check</param>
        private static Boolean IsEmpty(byte[][] arrays)
        {
            if (arrays == null || arrays.Length == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Concatenate byte arrays (join), used in GetBytes
        /// </summary>
        private static byte[] Concatenate(byte[][] values)
        {
            // A null or empty outer array yields an empty result, never null.
            if (IsEmpty(values))
            {
                return new byte[0];
            }

            // Null entries are skipped in both passes, so a missing length or octet array adds
            // nothing to the result.
            UInt32 byteLength = 0;
            foreach (byte[] array in values)
            {
                if (array != null)
                {
                    byteLength += (UInt32)array.Length;
                }
            }

            // Sized exactly from the first pass; the second pass fills it in the given order.
            byte[] buffer = new byte[byteLength];
            UInt32 index = 0;
            foreach (byte[] array in values)
            {
                if (array != null)
                {
                    Array.Copy(array, 0, buffer, (Int32)index, array.Length);
                    index += (UInt32)array.Length;
                }
            }
            return buffer;
        }
    }
}
