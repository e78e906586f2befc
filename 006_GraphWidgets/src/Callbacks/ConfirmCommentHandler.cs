/*
 * Callback that takes a collector, a comment and an action, returning nothing.
 */
using Seldevel.Controller;
using Seldevel.Model;

namespace Callbacks
{
	public delegate void ConfirmCommentHandler (ICollector collector, IComment comment, CommentAction action);
}
