/*
 * Kind of media file: a still image or a video.
 */
namespace TelraDex.Common.Enums
{
	public enum MediaType
	{
		Image,
		Video
	}
}
