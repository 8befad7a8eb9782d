/*
 * Void callback type whose only argument is itself an Action delegate.
 */
using System;
using Microsoft.Data.Sqlite;
using AngleSharp.Html.Dom;
using AngleSharp.Dom;
using static CoreLib.StreamInfo;
using AngleSharp.Dom;

namespace CoreLib
{
    public delegate void NetworkOptions(Action action);
}
