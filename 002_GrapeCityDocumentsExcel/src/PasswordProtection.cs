/*
 * Keeps a workbook-style protection record: lock flags for structure and windows, a password flag,
 * and the hash inputs and outputs that PasswordHashing produces and checks.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class PasswordProtection
	{
		private const int DefaultSpinCount = 100000;
		private const string DefaultAlgorithm = "SHA-512";

		public string LegacyHash;

		public bool LockStructure;

		public bool LockWindows;

		public int SpinCount = DefaultSpinCount;

		public string HashValue;

		public string AlgorithmName = DefaultAlgorithm;

		public string SaltValue;  // salt code

		public bool HasPassword;

		/// <summary>
		/// True only while every field equals its Reset value, so any lock, hash, salt or password
		/// flag makes it false.
		/// </summary>
		public bool IsUnprotected
		{
			get
			{
				return LegacyHash == null && !LockStructure && !LockWindows && SpinCount == DefaultSpinCount && HashValue == null
					&& SaltValue == null && !HasPassword && AlgorithmName.Equals(DefaultAlgorithm);
			}
		}

		public bool VerifyPassword(string password)
		{
			return PasswordHashing.VerifyPassword(password, LegacyHash, AlgorithmName, SaltValue, SpinCount, HashValue);
		}

		/// <summary>
		/// Only SaltValue and HashValue change here; LegacyHash, HasPassword and the lock flags
		/// keep their current values.
		/// </summary>
		public void SetPassword(string password)
		{
			SaltValue = PasswordHashing.GenerateSalt();
			HashValue = PasswordHashing.HashPassword(password, AlgorithmName, SaltValue, SpinCount);
		}

		public void Reset()
		{
			LegacyHash = null;
			LockStructure = false;
			LockWindows = false;
			SpinCount = DefaultSpinCount;
			HashValue = null;
			SaltValue = null;
			HasPassword = false;
			AlgorithmName = DefaultAlgorithm;
		}
	}
}
