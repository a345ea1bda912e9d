/*
 * Builds ASN.1 DER tag-length-value encodings. Each instance holds a one-byte tag and its content
 * octets. GetBytes first has SetLength work out the length field from the current content, then
 * joins tag, length and content with Concatenate. Because the length is recomputed on every
 * GetBytes call, content replaced through Octets is reflected in the next encoding.
 */
using System;

namespace welreTix.amtnew
{
    public class AsnType
    {

        #region variables

        /// <summary>
        /// When true, GetBytes emits the stored tag, length and octets exactly as held, without
        /// recomputing the length; both constructors set it false.
        /// </summary>
        private bool m_raw;
        private byte[] m_tag;
        /// <summary>
        /// Only SetLength fills this, so Length reads as empty until GetBytes has run, and it stays
        /// stale after an Octets assignment until the next GetBytes.
        /// </summary>
        private byte[] m_length;
        private byte[] m_octets;

        /// <summary>
        /// Length field used when the content is null, so a null-content element encodes as the tag
        /// followed by 0x00.
        /// </summary>
        private byte[] ZERO = { 0x00 };

        private byte[] EMPTY = { };

        #endregion

        // Constructors----------------------------------------

        public AsnType(byte tag, byte octet)
        {
            m_raw = false;
            m_tag = new byte[] { tag };
            m_octets = new byte[] { octet };
        }


        public AsnType(byte tag, byte[] octets)
        {
            m_raw = false;
            m_tag = new byte[] { tag };
            m_octets = octets;
        }

        // private methods-------------------------------------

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


        public byte[] Tag
        {
            get
            {
                if (m_tag != null)
                {
                    return m_tag;
                }
                else
                {
                    return EMPTY;
                }
            }
        }


        public byte[] Length
        {
            get
            {
                if (m_length != null)
                {
                    return m_length;
                }
                else
                {
                    return EMPTY;
                }
            }
        }


        public byte[] Octets
        {
            get
            {
                if (m_octets != null)
                {
                    return m_octets;
                }
                else
                {
                    return EMPTY;
                }
            }

            set
            {
                m_octets = value;
            }
        }

        // public methods---------------------------------------


        public byte[] GetBytes()
        {

            if (m_raw)
            {

                return Concatenate(new byte[][]{m_tag, m_length, m_octets});

            }
            else
            {

                SetLength();

                // Tag 0x05 (ASN.1 NULL) is written as the tag followed by the content, with no
                // length field between them.
                if (0x05==m_tag[0])
                {
                    return Concatenate(new byte[][] { m_tag, m_octets });

                }
                else
                {
                    return Concatenate(new byte[][] { m_tag, m_length, m_octets });
                }

            }

        }




        private void SetLength()
        {


            if (m_octets == null)
            {
                m_length = ZERO;
                return;
            }

            if (0x05==m_tag[0])
            {
                m_length = EMPTY;
                return;
            }



            byte[] length;

            // Lengths under 128 use the single-byte short form. Longer ones use 0x80 plus the
            // count of length bytes, followed by the length in big-endian order; for example, 200
            // gives 81 C8 and 300 gives 82 01 2C.
            if ((m_octets).Length < 128)
            {
                length = new byte[] { (byte)(m_octets.Length) };
            }
            else if ((m_octets).Length <= 0xFF)
            {
                length = new byte[] { 0x81, (byte)(m_octets.Length & 0xFF) };
            }
            else if ((m_octets).Length <= 0xFFFF)
            {
                length = new byte[] { 0x82, (byte)((m_octets.Length & 0xFF00) >> 8), (byte)(m_octets.Length & 0xFF) };
            }
            else if ((m_octets).Length <= 0xFFFFFF)
            {
                length = new byte[] { 0x83, (byte)((m_octets.Length & 0xFF0000) >> 16),
          (byte)((m_octets.Length & 0xFF00) >> 8), (byte)(m_octets.Length & 0xFF) };
            }
            else
            {
                length = new byte[] { 0x84, (byte)((m_octets.Length & 0xFF000000) >> 24),
          (byte)((m_octets.Length & 0xFF0000) >> 16), (byte)((m_octets.Length & 0xFF00) >> 8),
          (byte)(m_octets.Length & 0xFF) };
            }

            m_length = length;

        }

        private static bool IsEmpty(byte[][] arrays)
        {

            return arrays == null || arrays.Length == 0;

        }

        /// <summary>
        /// Works in two passes: it sums the lengths to size the buffer, then copies each array in
        /// order. Null entries are skipped, and a null or empty outer array yields an empty result.
        /// </summary>
        private static byte[] Concatenate(byte[][] values)
        {


            if (IsEmpty(values))
            {

                return new byte[0];

            }


            int total = 0;

            foreach (byte[] value in values)
            {

                if (value != null)
                {

                    total += value.Length;

                }

            }

            byte[] bytes = new byte[total];

            int current = 0;

            foreach (byte[] value in values)
            {

                if (value != null)
                {

                    System.Array.Copy(value, 0, bytes, current, value.Length);

                    current += value.Length;

                }

            }

            return bytes;

        }
    }
}
