using NGraphics;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
	/// Delegate for creation of image Canvases.
	/// </summary>
	/// <param name="size">Size of the Canvas to make.</param>
	/// <returns>The <see cref="IImageCanvas"/> constructed.</returns>
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
    public delegate IImageCanvas CanvasCreationDelegate(Size size);
}
