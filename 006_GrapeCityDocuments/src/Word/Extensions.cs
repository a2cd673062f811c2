/*
 * Answers three yes/no questions about a GeometryType value by testing its integer against private
 * enums that serve only as lookup sets. Each extension casts the value to int and asks
 * Enum.IsDefined whether that number is a member of the relevant set. Only the numeric values
 * matter; the member names carry no meaning. TextFrameSupported inverts its test, so its set is an
 * exclusion list.
 */
using System;

namespace GrapeCity.Documents.Word
{
    public static class Extensions
    {
        public static bool LineEndSupported(this GeometryType geometry)
        {
            // The int cast matches the private enums' underlying type, which Enum.IsDefined
            // requires; passing the GeometryType value itself would be a different enum type and
            // throw.
            return Enum.IsDefined(typeof(LineEndGeometry), (int)geometry);
        }

        public static bool IsLineGeometry(this GeometryType geometry)
        {
            return Enum.IsDefined(typeof(LineGeometryKind), (int)geometry);
        }

        public static bool TextFrameSupported(this GeometryType geometry)
        {
            // For example, 96 is in the exclusion set, so this returns false, while 50 is absent
            // and returns true.
            return !Enum.IsDefined(typeof(NoTextFrameGeometry), (int)geometry);
        }

        private enum NoTextFrameGeometry
        {
            Value0 = 0,
            Value1 = 1,
            Value95 = 95,
            Value96 = 96,
            Value97 = 97,
            Value98 = 98,
            Value99 = 99,
            Value100 = 100,
            Value101 = 101,
            Value102 = 102,
            Value103 = 103
        }

        /// <summary>
        /// Shares 0, 1 and 95 through 103 with both other sets; 96, for example, is a line
        /// geometry, supports line ends and has no text frame.
        /// </summary>
        private enum LineGeometryKind
        {
            Value0 = 0,
            Value1 = 1,
            Value88 = 88,
            Value89 = 89,
            Value90 = 90,
            Value91 = 91,
            Value92 = 92,
            Value93 = 93,
            Value94 = 94,
            Value95 = 95,
            Value96 = 96,
            Value97 = 97,
            Value98 = 98,
            Value99 = 99,
            Value100 = 100,
            Value101 = 101,
            Value102 = 102,
            Value103 = 103
        }

        /// <summary>
        /// Lookup ignores member order, so a new value can go anywhere in the list; 88 appears last
        /// yet still counts as supported.
        /// </summary>
        private enum LineEndGeometry
        {
            Value0 = 0,
            Value1 = 1,
            Value67 = 67,
            Value68 = 68,
            Value69 = 69,
            Value70 = 70,
            Value72 = 72,
            Value73 = 73,
            Value78 = 78,
            Value81 = 81,
            Value82 = 82,
            Value85 = 85,
            Value89 = 89,
            Value90 = 90,
            Value91 = 91,
            Value92 = 92,
            Value93 = 93,
            Value94 = 94,
            Value95 = 95,
            Value96 = 96,
            Value97 = 97,
            Value98 = 98,
            Value99 = 99,
            Value100 = 100,
            Value101 = 101,
            Value102 = 102,
            Value103 = 103,
            Value107 = 107,
            Value108 = 108,
            Value109 = 109,
            Value110 = 110,
            Value111 = 111,
            Value112 = 112,
            Value113 = 113,
            Value114 = 114,
            Value115 = 115,
            Value104 = 104,
            Value105 = 105,
            Value106 = 106,
            Value119 = 119,
            Value120 = 120,
            Value126 = 126,
            Value127 = 127,
            Value134 = 134,
            Value135 = 135,
            Value137 = 137,
            Value145 = 145,
            Value146 = 146,
            Value154 = 154,
            Value155 = 155,
            Value123 = 123,
            Value124 = 124,
            Value148 = 148,
            Value121 = 121,
            Value122 = 122,
            Value88 = 88
        }
    }
}
