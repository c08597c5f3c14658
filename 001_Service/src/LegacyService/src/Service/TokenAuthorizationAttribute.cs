/*
 * Data-free marker; the Swagger operation filter detects it on classes or methods.
 */
using System;

namespace QuataVik.Enterpise.Service
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class TokenAuthorizationAttribute : Attribute
    {
        public TokenAuthorizationAttribute()
        {
        }
    }
}
