/*
 * Attribute taking a member number; the constructor discards the number, so only the attribute's
 * presence remains.
 */
using System;

namespace MsgPack.Serialization
{
    public class MessagePackMemberAttribute : Attribute
    {

        public MessagePackMemberAttribute(int n)
        {

        }

    }
}
