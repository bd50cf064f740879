/*
 * Login result holding an access token string and its expiry as a DateTime.
 */
using System;

namespace MelnoBex.Models.Autenticacion
{
    public class AuthResponse
    {
        public string access_token { get; set; }
        public DateTime expires { get; set; }
    }
}
