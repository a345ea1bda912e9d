/*
 * Captures one property of a message object through reflection: its MessageMember attribute,
 * current value, PropertyInfo and type.
 */
using System;
using System.Reflection;


namespace welreTix.RemoteHelper.Vnc
{
    public class MessageMemberInfo
    {
        public object Value { get; private set; }

        public PropertyInfo PropertyInfo { get; private set; }

        public MessageMemberAttribute MessageMemberAttribute { get; private set; }

        public Type Type { get; private set; }

        public static MessageMemberInfo FromPropertyInfo(PropertyInfo pi, object obj)
        {
            if (pi == null)
                throw new ArgumentNullException("pi");

            // The value is read once, here, so later changes to the object are not reflected in
            // this instance.
            var result = new MessageMemberInfo()
            {
                MessageMemberAttribute = pi.GetCustomAttribute<MessageMemberAttribute>(),
                Value = pi.GetValue(obj),
                PropertyInfo = pi,
                Type = pi.PropertyType
            };

            return result;
        }
    }
}
