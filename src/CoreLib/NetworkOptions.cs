using System;
using Microsoft.Data.Sqlite;
using AngleSharp.Dom.Html;
using AngleSharp.Extensions;
using static CoreLib.StreamInfo;
using AngleSharp.Dom;

namespace CoreLib
{
    public delegate void NetworkOptions(Action action);
}
