/*
 * Defines an exception constructed with an empty message and no inner exception.
 */
using System;
using System.Reflection;

namespace Seldevel.ExceptionManagement
{
    [ObfuscationAttribute(ApplyToMembers = true)]
	public class EmptySupportException : Exception
	{
        public EmptySupportException()
            : base(string.Empty)
        {
        }
	}
}
