/*
 * Declares a callback delegate that receives a link's Uri and returns nothing.
 */
using System;
using System.Runtime.CompilerServices;

namespace sydeTix.Presentation.Documents
{
    public delegate void LinkCallbackDelegate(Uri linkUri);
}
