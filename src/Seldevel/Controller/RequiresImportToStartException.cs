/*
 * Exception raised when a previously exported file must be imported as a new license before
 * continuing. The parameterless constructor supplies that message.
 */
using System;

namespace Seldevel.Controller
{
    public class RequiresImportToStartException : Exception
    {
        public RequiresImportToStartException()
            : base( "You must import your previously exported file as a new license before you more forward!" )
        {
            
        }

        public RequiresImportToStartException( string msg, Exception inner )
            : base( msg, inner )
        {

        }

    }
}
