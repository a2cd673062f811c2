/*
 * Internal tag set; Unknown is zero, so default values read as Unknown.
 */
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Text
{
	enum SbixTag
	{
		Unknown = 0,
		jpg,
		png,
		tiff,
		dupe
	}
}
