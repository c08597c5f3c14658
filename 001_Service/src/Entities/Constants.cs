/*
 * Keeps one shared fixed date as a static read-only field.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public static class Constants
    {
        // Последняя дата остатков AS-8X
        public static readonly DateTime LastRemDate = new DateTime(2079, 1, 1);
    }
}
