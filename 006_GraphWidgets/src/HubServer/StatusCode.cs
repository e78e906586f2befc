/*
 * Negative status codes from -1 to -10, plus -12, stored as short.
 */
namespace HubServer
{
	public enum StatusCode : short
	{
		ErrorOne = -1,
		ErrorTwo = -2,
		ErrorThree = -3,
		ErrorFour = -4,
		ErrorFive = -5,
		ErrorSix = -6,
		ErrorSeven = -7,
		ErrorEight = -8,
		ErrorNine = -9,
		ErrorTen = -10,
		ErrorTwelve = -12,
	}
}
