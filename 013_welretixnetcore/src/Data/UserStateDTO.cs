/*
 * Pairs a user id with a UserEnum state value.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data;

public class UserStateDTO
{
    public Guid UserId { get; set; }
    public UserEnum UserState { get; set; }
}
