/*
 * Keeps the current user's name and login time as shared static state.
 */
using System;

namespace Dorvetec.Trinethra.Util
{
    public static class UserSecurity
    {
        public static string LoggedInUser { get; set; }
        public static DateTime LoggedinDateTime { get; set; }
    }
}
