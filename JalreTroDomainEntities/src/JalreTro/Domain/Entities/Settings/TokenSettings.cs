/*
 * Token settings row: an int and an optional double each for access and refresh tokens.
 */
using System;

namespace JalreTro.Domain.Entities.Settings
{
    public class TokenSettings
    {
        public Guid Id { get; set; }
        public int AccessTokenUoT { get; set; }
        public double? AccessTokenTimeSpan { get; set; }
        public int RefreshTokenUoT { get; set; }
        public double? RefreshTokenTimeSpan { get; set; }
    }
}
