/*
 * Holds the login response that GetToken deserializes, reading only Token.
 */
using System;
using System.Net.Http;

namespace RALNONO.Server.API.Client.IO.Console
{
    public class LoginResult
    {
        public string Token { get; set; }
        public bool Successful { get; set; }
        public string Error { get; set; }
    }
}
