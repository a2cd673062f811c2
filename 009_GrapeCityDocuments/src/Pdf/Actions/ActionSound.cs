#nullable enable

using System;

using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Resources;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Actions
{
	/// <summary>Represents the action which plays a sound.</summary>
	public class ActionSound : ActionBase
	{
		/// <summary>
		/// Wraps an existing action dictionary as it stands; unlike the public constructors it
		/// writes no Type or S entry.
		/// </summary>
		internal ActionSound(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="ActionSound"/> class.</summary>
		public ActionSound() : base(new PdfDictObject())
		{
			// A new action gets its Type and its S subtype as Sound, so readers of the dictionary
			// dispatch it to this class.
			m_Dict.Set(PdfName.Std.Type, PdfName.Std.Action);
			m_Dict.Set(PdfName.Std.S, PdfName.Std.Sound);
		}

		/// <summary>Initializes a new instance of the <see cref="ActionSound"/> class.</summary>
		/// <param name="soundObject">The instance of <see cref="SoundObject"/> class.</param>
		public ActionSound(SoundObject soundObject) : this()
		{
			// Chains to the parameterless constructor first, so Type and S are already set before
			// the sound stream is attached.
			m_Dict.Set(PdfName.Std.Sound, soundObject);
		}

		/// <summary>
		/// Merging builds an empty wrapper with no dictionary and fills it from the source
		/// afterwards, so no Type or S entries are written here.
		/// </summary>
		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
		{
			return new ActionSound(null);
		}

		/// <summary>Gets or sets the instance of <see cref="SoundObject"/> class.</summary>
		public SoundObject? Sound
		{
			get
			{
				// Sound is a stream object; the helper wraps the stream found under the Sound key
				// through SoundObject.CreateInstance, or yields null when the entry is absent.
				return PdfObjectHelper.Get<SoundObject, PdfStreamObjectBase>(m_Dict, PdfName.Std.Sound, null, SoundObject.CreateInstance);
			}
			set
			{
				m_Dict.Set(PdfName.Std.Sound, value);
			}
		}

		/// <summary>Gets or sets the value of volume property, between -1.0 and 1.0.</summary>
		/// <remarks>The default value is 1.0 .</remarks>
		/// <value>
		/// <para>A number specifying the volume at which to play the sound between -1.0(silence) and 1.0(maximum volume), 0 indicates the volume is unchanged from the current setting.</para>
		/// </value>
		public float Volume
		{
			get
			{
				// An absent Volume entry reads as 1.0, the full volume.
				return m_Dict.GetFloat(PdfName.Std.Volume, 1f);
			}
			set
			{
				// Only values from -1.0 to 1.0 inclusive are stored; for example 1.5 throws and
				// the dictionary is left unchanged.
				if (value < -1f || value > 1f)
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}
				// The last argument is the default, 1.0, matching the default the getter reads.
				m_Dict.SetFloat(PdfName.Std.Volume, value, 1f);
			}
		}

		/// <summary>
		/// Gets or sets the value of whether or not to play the sound asynchronously.
		/// If <see langword="true"/>, allow any interactions with the viewer application to continue concurrently while the sound is played.
		/// If <see langword="false"/>, disallow all interactions with the viewing application until the sound completes.
		/// </summary>
		/// <value>
		/// <para>If <see langword="true"/>, allow any interactions with the viewer application to continue concurrently while the sound is played.</para>
		/// <para>If <see langword="false"/>, disallow all interactions with the viewing application until the sound completes.</para>
		/// <para>The default value is <see langword="false"/>.</para>
		/// </value>
		public bool Synchronous
		{
			get
			{
				// A missing Synchronous entry reads as false.
				return m_Dict.GetBool(PdfName.Std.Synchronous, false);
			}
			set
			{
				m_Dict.SetBool(PdfName.Std.Synchronous, value, false);
			}
		}

		/// <summary>
		/// Gets or sets the value of whether or not to repeat the sound indefinitely until the action that began the sound is explicitly stopped
		/// by another sound action with the <see cref="PdfName.Std.StopSound"/> action type.
		/// </summary>
		/// <value>
		/// <para>If <see langword="true"/>, repeat the sound indefinitely.</para>
		/// <para>If <see langword="false"/>, play the sound only once.</para>
		/// <para>The default value is <see langword="false"/>.</para>
		/// </value>
		public bool Repeat
		{
			get
			{
				// A missing Repeat entry reads as false, so the sound plays once.
				return m_Dict.GetBool(PdfName.Std.Repeat, false);
			}
			set
			{
				m_Dict.SetBool(PdfName.Std.Repeat, value,false);
			}
		}

		/// <summary>Gets or sets the value of whether or not to play the sound by mixing it with any other sounds that may already be playing.</summary>
		/// <value>
		///	<para>If <see langword="true"/>, mix the sound with other sounds that may already be playing.</para>
		///	<para>If <see langword="false"/>, stop any other sounds that are currently playing before playing the new sound.</para>
		///	<para>The default value is <see langword="false"/>.</para>
		/// </value>
		public bool Mix
		{
			get
			{
				// A missing Mix entry reads as false.
				return m_Dict.GetBool(PdfName.Std.Mix, false);
			}
			set
			{
				m_Dict.SetBool(PdfName.Std.Mix, value, false);
			}
		}
	}

	/// <summary>Represents the unknown action type.</summary>
	public class ActionUnknown : ActionBase
	{
		/// <summary>
		/// Wraps an action whose subtype maps to no specific action class; it adds no members of
		/// its own.
		/// </summary>
		internal ActionUnknown(IPdfDict? dict) : base(dict)
		{

		}

		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
		{
			return new ActionUnknown(null);
		}
	}
}
