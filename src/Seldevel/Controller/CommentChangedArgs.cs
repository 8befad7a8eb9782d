/*
 * Event data pairing a changed comment with the action applied to it, marked Referenceable for the
 * remoting layer.
 */
using System;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Common;
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.Referenceable )]
	public class CommentChangedArgs : ICommentChangeArgs
	{
		public CommentChangedArgs() : base()
		{
		}

		public IComment Comment
		{
			get;
			set;
		}
		
		public CommentAction Action
		{
			get;
			set;
		}
	}
}
