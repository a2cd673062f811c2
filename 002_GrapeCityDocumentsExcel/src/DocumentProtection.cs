/*
 * Stores a document's protection settings: hash algorithm, spin count, salt, salted hash, an older
 * hash, two flags and an author. SetPassword and VerifyPassword hand these fields to
 * PasswordHashing, and Reset returns every field to the values that IsDefault tests for.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal partial class DocumentProtection
	{
		private const int DefaultSpinCount = 100000;
		private const string DefaultAlgorithm = "SHA-512";

		string author;

		public bool Option1;

		public int SpinCount = DefaultSpinCount;

		public string HashValue;

		public string AlgorithmName = DefaultAlgorithm;

		public string SaltValue;  // salt code

		public bool Option2;

		public string LegacyHash;

		private SpreadsheetDocument document;

		public DocumentProtection(SpreadsheetDocument document)
		{
			this.document = document;
		}

		/// <summary>
		/// When no author is set, this falls back to the document's Location, and then to a fixed
		/// product text, so it never returns null.
		/// </summary>
		public string Author
		{
			get
			{
				if (!string.IsNullOrEmpty(author))
					return author;
				if (!string.IsNullOrEmpty(document.Location))
					return document.Location!;
				return "Document Solutions for Excel";
			}
			set
			{
				author = value;
			}
		}

		/// <summary>
		/// Tests the author field rather than Author, because Author's fallbacks would always give
		/// a non-null value.
		/// </summary>
		public bool IsDefault => LegacyHash == null && !Option1 && author == null && SpinCount == DefaultSpinCount
			&& HashValue == null && SaltValue == null && Option2 == false && AlgorithmName.Equals(DefaultAlgorithm);

		public bool VerifyPassword(string password)
		{
			return PasswordHashing.VerifyPassword(password, LegacyHash, AlgorithmName, SaltValue, SpinCount, HashValue);
		}

		public void SetPassword(string password)
		{
			// Clearing LegacyHash leaves only the new salted hash, which is made with the current
			// AlgorithmName and SpinCount.
			LegacyHash = null;
			SaltValue = PasswordHashing.GenerateSalt();
			HashValue = PasswordHashing.HashPassword(password, AlgorithmName, SaltValue, SpinCount);
		}

		public void Reset()
		{
			LegacyHash = null;
			Option1 = false;
			author = null;
			SpinCount = DefaultSpinCount;
			HashValue = null;
			SaltValue = null;
			Option2 = false;
			AlgorithmName = DefaultAlgorithm;
		}
	}
}
