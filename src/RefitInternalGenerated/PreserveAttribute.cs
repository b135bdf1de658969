/*
 * Declares an internal, sealed marker attribute for types and members; it holds only two flags and
 * no logic of its own.
 */
using System;

namespace Victoria.DelegateApp.Portable.RefitInternalGenerated
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.AttributeUsage(
    global::System.AttributeTargets.Class |
    global::System.AttributeTargets.Constructor |
    global::System.AttributeTargets.Delegate |
    global::System.AttributeTargets.Enum |
    global::System.AttributeTargets.Event |
    global::System.AttributeTargets.Field |
    global::System.AttributeTargets.Interface |
    global::System.AttributeTargets.Method |
    global::System.AttributeTargets.Property |
    global::System.AttributeTargets.Struct)]
    sealed class PreserveAttribute : global::System.Attribute
    {
    #pragma warning disable 0649
        /// <summary>
        /// Nothing here assigns either flag; they get values from named arguments where the
        /// attribute is applied, so warning 0649 is suppressed.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    #pragma warning restore 0649
    }
}
