/*
 * Direct-casts an object to an Action taking an LndRequestMessage; a null object yields null,
 * while an object not convertible to that Action type throws InvalidCastException.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
    #pragma warning disable SA1402 // FileMayOnlyContainASingleClass
    internal sealed class FormLayout
#pragma warning restore SA1402 // FileMayOnlyContainASingleClass
    {
        internal static Action<LndRequestMessage> QuoteDirectory(object currentFilter)
        {
            return (Action<LndRequestMessage>)currentFilter;
        }
    }
}
