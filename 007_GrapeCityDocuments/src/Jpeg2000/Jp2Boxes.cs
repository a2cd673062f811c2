/*
 * Collects the metadata boxes of a JPEG 2000 file in memory: single boxes sit in settable
 * properties, and repeatable boxes sit in lists that are created once and exposed directly, so
 * callers can append through the Add helpers or edit the lists themselves. Some Set helpers create
 * a box on first use and then update it, while others build a new instance and replace the old
 * one. EnumerateTexts, GetFlaggedSegments, GetSegmentsByIndex and the Find methods only filter
 * these lists and leave them unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Jpeg2000
{
    internal class Jp2Boxes
    {
        private DataReferenceBox fileType;

        /// <summary>
        /// Only stored and returned; none of the Add or Set methods in this class check it before
        /// changing boxes.
        /// </summary>
        private bool isMetadataLocked;

        private UuidInfoBox uuidInfo;

        private ReaderRequirementsBox readerRequirements;

        private ContiguousCodestreamBox codestreamBox;

        private DisplayResolutionBox displayResolution;

        private BitsPerComponentBox bitsPerComponent;

        private ImageHeaderBox imageHeader;

        private PaletteBox componentInfo;

        private ComponentMappingBox colourMap;

        private BitsPerComponentBox2 captureResolution;

        private ResolutionBox resolution;

        /// <summary>
        /// Like the other list properties, this returns the live list rather than a copy, so
        /// changes made by callers are seen by every later query.
        /// </summary>
        public List<CommentBox> Comments
        {
            get
            {
                return this.comments;
            }
        }

        public List<SegmentItem> Segments
        {
            get
            {
                return this.segments;
            }
        }

        public List<XmlBox> XmlBoxes
        {
            get
            {
                return this.xmlBoxes;
            }
        }

        public List<UuidBox> UuidBoxes
        {
            get
            {
                return this.uuidBoxes;
            }
        }

        public List<JprBox> JprBoxes
        {
            get
            {
                return this.jprBoxes;
            }
        }

        public List<IntellectualPropertyBox> IntellectualPropertyBoxes
        {
            get
            {
                return this.intellectualPropertyBoxes;
            }
        }

        public List<LabelBox> AssociationBoxes
        {
            get
            {
                return this.associationBoxes;
            }
        }

        public List<AssociationBox> ColourBoxes
        {
            get
            {
                return this.colourBoxes;
            }
        }

        public DataReferenceBox FileType
        {
            get
            {
                return this.fileType;
            }
            set
            {
                this.fileType = value;
            }
        }

        public List<FragmentTableBox> PaletteBoxes
        {
            get
            {
                return this.paletteBoxes;
            }
        }

        public List<CrossReferenceBox> ComponentMappingBoxes
        {
            get
            {
                return this.componentMappingBoxes;
            }
        }

        public List<CodestreamHeaderBox> ChannelDefinitionBoxes
        {
            get
            {
                return this.channelDefinitionBoxes;
            }
        }

        public List<CompositingLayerHeaderBox> ResolutionBoxes
        {
            get
            {
                return this.resolutionBoxes;
            }
        }

        public bool IsMetadataLocked
        {
            get
            {
                return this.isMetadataLocked;
            }
            set
            {
                this.isMetadataLocked = value;
            }
        }

        public bool HasBoxes
        {
            get
            {
                // Only these six collections count, so a container holding only comments,
                // segments, XML, UUID, JPR, intellectual-property or label boxes, or single boxes
                // such as ImageHeader, reports false.
                return this.ColourBoxes.Count > 0 || this.FileType != null || this.PaletteBoxes.Count > 0 || this.ComponentMappingBoxes.Count > 0 || this.ChannelDefinitionBoxes.Count > 0 || this.ResolutionBoxes.Count > 0;
            }
        }

        public UuidInfoBox UuidInfo
        {
            get
            {
                return this.uuidInfo;
            }
            set
            {
                this.uuidInfo = value;
            }
        }

        public ReaderRequirementsBox ReaderRequirements
        {
            get
            {
                return this.readerRequirements;
            }
            set
            {
                this.readerRequirements = value;
            }
        }

        public ContiguousCodestreamBox CodestreamBox
        {
            get
            {
                return this.codestreamBox;
            }
            set
            {
                this.codestreamBox = value;
            }
        }

        public DisplayResolutionBox DisplayResolution
        {
            get
            {
                return this.displayResolution;
            }
            set
            {
                this.displayResolution = value;
            }
        }

        public BitsPerComponentBox BitsPerComponent
        {
            get
            {
                return this.bitsPerComponent;
            }
            set
            {
                this.bitsPerComponent = value;
            }
        }

        public ImageHeaderBox ImageHeader
        {
            get
            {
                return this.imageHeader;
            }
            set
            {
                this.imageHeader = value;
            }
        }

        public PaletteBox ComponentInfo
        {
            get
            {
                return this.componentInfo;
            }
            set
            {
                this.componentInfo = value;
            }
        }

        public ComponentMappingBox ColourMap
        {
            get
            {
                return this.colourMap;
            }
            set
            {
                this.colourMap = value;
            }
        }

        public BitsPerComponentBox2 CaptureResolution
        {
            get
            {
                return this.captureResolution;
            }
            set
            {
                this.captureResolution = value;
            }
        }

        public ResolutionBox Resolution
        {
            get
            {
                return this.resolution;
            }
            set
            {
                this.resolution = value;
            }
        }

        /// <summary>
        /// Language defaults to "en", the same default CommentBox has when built without one.
        /// </summary>
        public void AddComment(string text, string language = "en")
        {
            this.Comments.Add(new CommentBox
            {
                Text = text,
                Language = language
            });
        }

        public void AddXml(string contents)
        {
            this.XmlBoxes.Add(new XmlBox
            {
                Contents = contents
            });
        }

        public void AddUuid(Guid uuid, byte[] data)
        {
            this.UuidBoxes.Add(new UuidBox
            {
                Uuid = uuid,
                Data = data
            });
        }

        public void AddJpr(string text)
        {
            this.JprBoxes.Add(new JprBox
            {
                Text = text
            });
        }

        /// <summary>
        /// Each call appends a new LabelBox holding only the label; an equal label already in the
        /// list is not merged or replaced.
        /// </summary>
        public void AddAssociation(string label)
        {
            this.AssociationBoxes.Add(new LabelBox
            {
                Label = label
            });
        }

        /// <summary>
        /// Returns the new box so the caller can add more children; a label becomes one child Box
        /// whose payload is the label's UTF-8 bytes, and a null or empty label adds no child.
        /// </summary>
        public AssociationBox AddColour(NumberListBox entityRefs, string label = null)
        {
            AssociationBox box = new AssociationBox
            {
                EntityRefs = entityRefs
            };
            if (!string.IsNullOrEmpty(label))
            {
                box.Children.Add(new Box
                {
                    BoxType = 1818389536,
                    Payload = System.Text.Encoding.UTF8.GetBytes(label)
                });
            }
            this.ColourBoxes.Add(box);
            return box;
        }

        /// <summary>
        /// Text entries leave l at its default false, which is how EnumerateTexts tells them apart
        /// from AddBinaryCodestream entries, which set l to true.
        /// </summary>
        public void AddCodestream(string text, int number = 1, bool flagged = true, int segmentIndex = -1)
        {
            this.Segments.Add(new SegmentItem
            {
                g = text,
                i = number,
                j = flagged,
                k = segmentIndex
            });
        }

        /// <summary>
        /// Because l is set, EnumerateTexts always skips these entries, and g is never assigned
        /// here.
        /// </summary>
        public void AddBinaryCodestream(byte[] data, int number, bool flagged = true, int segmentIndex = -1)
        {
            this.Segments.Add(new SegmentItem
            {
                h = data,
                i = number,
                j = flagged,
                k = segmentIndex,
                l = true
            });
        }

        /// <summary>
        /// Runs lazily as an iterator: all non-empty comment texts come first in list order, then
        /// the g text of each segment whose l is false and whose g is non-empty. The indexed loops
        /// reread Count on every step, so items appended during enumeration are also reached
        /// instead of raising an exception.
        /// </summary>
        public IEnumerable<string> EnumerateTexts()
        {
            for (int i = 0; i < this.Comments.Count; i++)
            {
                if (!string.IsNullOrEmpty(this.Comments[i].Text))
                {
                    yield return this.Comments[i].Text;
                }
            }
            for (int i = 0; i < this.Segments.Count; i++)
            {
                if (this.Segments[i].l || string.IsNullOrEmpty(this.Segments[i].g))
                {
                    continue;
                }
                yield return this.Segments[i].g;
            }
            yield break;
        }

        /// <summary>
        /// Returns a deferred query, so the result reflects Segments at the moment it is
        /// enumerated, not when this method is called.
        /// </summary>
        public IEnumerable<SegmentItem> GetFlaggedSegments()
        {
            return from segment in this.Segments
                   where segment.j
                   select segment;
        }

        /// <summary>
        /// Flagged entries never match here, whatever their k: AddCodestream("x") with defaults has
        /// j true and k -1, so GetSegmentsByIndex(-1) skips it, while AddCodestream("x", 1, false)
        /// is returned by GetSegmentsByIndex(-1).
        /// </summary>
        public IEnumerable<SegmentItem> GetSegmentsByIndex(int segmentIndex)
        {
            return from segment in this.Segments
                   where !segment.j && segment.k == segmentIndex
                   select segment;
        }

        /// <summary>
        /// Always replaces any earlier codestream box with a new one built from the given array.
        /// </summary>
        public void SetContiguousCodestream(byte[] data)
        {
            this.CodestreamBox = new ContiguousCodestreamBox(data);
        }

        /// <summary>
        /// The box is created on the first call and reused afterwards, so capture and non-capture
        /// calls both update the same DisplayResolution instance, the first through a and the
        /// second through b.
        /// </summary>
        public void SetDisplayResolution(double horizontal, double vertical, bool capture = false)
        {
            if (this.DisplayResolution == null)
            {
                this.DisplayResolution = new DisplayResolutionBox();
            }
            if (capture)
            {
                this.DisplayResolution.a(horizontal, vertical);
                return;
            }
            this.DisplayResolution.b(horizontal, vertical);
        }

        /// <summary>
        /// Replaces the previous ComponentInfo entirely rather than merging with it.
        /// </summary>
        public void SetComponentInfo(int entryCount, int columnCount, short[] bitDepths, int[][] entries)
        {
            this.ComponentInfo = new PaletteBox
            {
                EntryCount = entryCount,
                ColumnCount = columnCount,
                BitDepths = bitDepths,
                Entries = entries
            };
        }

        /// <summary>
        /// Every call goes to the same ColourMap, which is created on the first call and never
        /// reset here.
        /// </summary>
        public void SetColourMapEntry(ushort component, byte type, byte column)
        {
            if (this.ColourMap == null)
            {
                this.ColourMap = new ComponentMappingBox();
            }
            this.ColourMap.Add(component, type, column);
        }

        /// <summary>
        /// Both resolution setters discard the previous Resolution and install whatever the static
        /// factory returns.
        /// </summary>
        public void SetResolution(int count, int[] first = null, int[] second = null)
        {
            this.Resolution = ResolutionBox.f(count, first, second);
        }

        public void SetDefaultResolution(int count, int value)
        {
            this.Resolution = ResolutionBox.g(count, value);
        }

        /// <summary>
        /// List.Find returns the first match in insertion order, or null when no box qualifies; one
        /// box can satisfy both IsXmp and IsIptc and then be returned by either finder.
        /// </summary>
        public XmlBox FindXmlBox()
        {
            return this.XmlBoxes.Find((XmlBox box) => box.IsXmp);
        }

        public XmlBox FindIptcBox()
        {
            return this.XmlBoxes.Find((XmlBox box) => box.IsIptc);
        }

        /// <summary>
        /// Replaces rather than merges: the UUID list is cleared and refilled from uuids, a null
        /// argument leaves it empty, and the URL and both flags are overwritten even when passed as
        /// their defaults.
        /// </summary>
        public void SetUuidInfo(List<Guid> uuids, string url = null, byte majorFlags = 0, byte minorFlags = 0)
        {
            if (this.UuidInfo == null)
            {
                this.UuidInfo = new UuidInfoBox();
            }
            this.UuidInfo.Uuids.Clear();
            if (uuids != null)
            {
                foreach (Guid item in uuids)
                {
                    this.UuidInfo.Uuids.Add(item);
                }
            }
            this.UuidInfo.Url = url;
            this.UuidInfo.MajorFlags = majorFlags;
            this.UuidInfo.MinorFlags = minorFlags;
        }

        /// <summary>
        /// Skips a GUID that is already present, so adding the same one twice keeps a single entry;
        /// URL and flags stay as they were.
        /// </summary>
        public void AddUuidInfo(Guid uuid)
        {
            if (this.UuidInfo == null)
            {
                this.UuidInfo = new UuidInfoBox();
            }
            if (!this.UuidInfo.Uuids.Contains(uuid))
            {
                this.UuidInfo.Uuids.Add(uuid);
            }
        }

        /// <summary>
        /// The UUID list is kept as it is, MinorFlags becomes 1 when enabled and 0 otherwise, and
        /// MajorFlags is overwritten with the given value.
        /// </summary>
        public void SetUuidUrl(string url, bool enabled = true, byte majorFlags = 0)
        {
            if (this.UuidInfo == null)
            {
                this.UuidInfo = new UuidInfoBox();
            }
            this.UuidInfo.Url = url;
            this.UuidInfo.MajorFlags = majorFlags;
            this.UuidInfo.MinorFlags = (byte)(enabled ? 1 : 0);
        }

        /// <summary>
        /// These lists are readonly and created along with the instance, so the list properties
        /// never return null and need no checks.
        /// </summary>
        private readonly List<CommentBox> comments = new List<CommentBox>();

        private readonly List<SegmentItem> segments = new List<SegmentItem>();

        private readonly List<XmlBox> xmlBoxes = new List<XmlBox>();

        private readonly List<UuidBox> uuidBoxes = new List<UuidBox>();

        private readonly List<JprBox> jprBoxes = new List<JprBox>();

        private readonly List<IntellectualPropertyBox> intellectualPropertyBoxes = new List<IntellectualPropertyBox>();

        private readonly List<LabelBox> associationBoxes = new List<LabelBox>();

        private readonly List<AssociationBox> colourBoxes = new List<AssociationBox>();

        private readonly List<FragmentTableBox> paletteBoxes = new List<FragmentTableBox>();

        private readonly List<CrossReferenceBox> componentMappingBoxes = new List<CrossReferenceBox>();

        private readonly List<CodestreamHeaderBox> channelDefinitionBoxes = new List<CodestreamHeaderBox>();

        private readonly List<CompositingLayerHeaderBox> resolutionBoxes = new List<CompositingLayerHeaderBox>();
    }
}
