/*
 * Key for finding a defined name by Name and Index, usable in hashed collections because it
 * overrides both equality and hashing.
 */
using System;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.Drawing;

#pragma warning disable CS0657

namespace GrapeCity.Documents.Excel
{
	internal class DefinedNameKey
	{
		public string? Name;

		public string? Scope;

		public int Index = -1;

		/// <summary>
		/// Scope is left out of hashing and equality, so two keys that differ only in Scope count
		/// as equal.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode() ^ Index.GetHashCode();
		}

		public override bool Equals(object? obj)
		{
			DefinedNameKey other = obj as DefinedNameKey;
			if (other == null)
				return false;
			return this.Name.Equals(other.Name) && this.Index == other.Index;
		}
	}
}
