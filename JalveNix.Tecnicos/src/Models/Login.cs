/*
 * Holds sign-in credentials with surrounding whitespace trimmed; a null argument throws when
 * trimmed.
 */
using System;

namespace JalveNix.Tecnicos.Models
{
    public class Login
    {

        public string Email { get; private set; }
        public string Senha { get; private set; }

        public Login(string email, string senha)
        {
            Email = email.Trim();
            Senha = senha.Trim();

        }
    }
}
