/*
 * TORDENIADataResult is an immutable record that pairs a TORDENIADataType with an optional
 * exception. There is one factory method for each of the eight types, and each passes its
 * exception straight to the constructor. Equality compares the type and the exception together.
 */
using System;

namespace DorleVan.Shared.Models.TORDENIA
{
	public class TORDENIADataResult
	{
		public TORDENIADataType DataType { get; }
		public Exception Exception { get; }

		/// <summary>
		/// Both values are set only here and have no setters, so a result never changes once made.
		/// </summary>
		public TORDENIADataResult(TORDENIADataType dataType, Exception exception = null)
		{
			DataType = dataType;
			Exception = exception;
		}
		
		/// <summary>
		/// Each factory leaves the exception null unless one is passed in.
		/// </summary>
		public static TORDENIADataResult User(Exception exception = null) => new TORDENIADataResult(TORDENIADataType.User, exception);
		public static TORDENIADataResult ProfileSettings(Exception exception = null) => new TORDENIADataResult(TORDENIADataType.ProfileSettings, exception);
		public static TORDENIADataResult Articles(Exception exception = null) => new TORDENIADataResult(TORDENIADataType.Articles, exception);
		public static TORDENIADataResult Covers(Exception exception = null) => new TORDENIADataResult(TORDENIADataType.Covers, exception);
		public static TORDENIADataResult UserCovers(Exception exception = null) => new TORDENIADataResult(TORDENIADataType.UserCovers, exception);
		public static TORDENIADataResult Promotions(Exception exception = null) => new TORDENIADataResult(TORDENIADataType.Promotions, exception);
		public static TORDENIADataResult KioskFiles(Exception exception = null) => new TORDENIADataResult(TORDENIADataType.KioskFiles, exception);
		public static TORDENIADataResult Translations(Exception exception = null) => new TORDENIADataResult(TORDENIADataType.Translations, exception);
		
		/// <summary>
		/// This agrees with Equals, so equal results always give equal hashes.
		/// </summary>
		public override int GetHashCode() => (DataType, Exception).GetHashCode();
		
		/// <summary>
		/// Exception does not override Equals, so the exceptions are compared by reference. Two
		/// results of the same type with null exceptions are equal, but two different exception
		/// objects with the same message are not.
		/// </summary>
		public override bool Equals(object obj)
			=> obj is TORDENIADataResult p && (DataType, Exception).Equals((p.DataType, p.Exception));
	
		public override string ToString() => $"[{nameof(TORDENIADataResult)}: {nameof(DataType)}={DataType}, {nameof(Exception)}={Exception}]";
	}
}
