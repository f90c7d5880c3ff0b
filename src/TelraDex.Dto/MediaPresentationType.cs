/*
 * Integer codes returned by MediaDto.PresentationType: header is 1, item is 2.
 */
using System;

namespace TelraDex.Dto
{
	public static class MediaPresentationType
	{
		public const Int32 header = 1;
		public const Int32 item = 2;
	}
}
