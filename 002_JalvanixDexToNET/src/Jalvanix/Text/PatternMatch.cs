/*
 * Matches strings against a pattern in which one character stands for any run of characters and
 * another for exactly one character. Setting the pattern lowercases it unless matching is
 * case-sensitive, then parses it. A pattern whose only wildcards are multi-character ones at its
 * ends is trimmed to a plain exact, prefix, suffix or substring test. Any other pattern is split
 * into segments that a recursive backtracking matcher walks. IsMatch stores the input and its
 * length in fields that this matcher reads.
 */
using System;
using System.Collections;
using System.Runtime;

namespace Jalvanix.Text
{
	internal class PatternMatch
	{
		#region Private

		private const char DEFAULT_WILDCARD = '*';
		private const char DEFAULT_SINGLECHARWILDCARD = '?';

		private char wildcard;
		private char singleCharWildCard;
		/// <summary>
		/// Kept unchanged so that toggling CaseSensitive can re-parse from the pattern as first
		/// given.
		/// </summary>
		private string origPattern;
		private string pattern;
		private int patternLength;
		private bool caseSensitive;
		private string[] segments;
		private int segmentCount;

		private CompareType compareType;
		private int compareStringLength;
		private string compareString;
		#endregion

		public PatternMatch(char wildcard, char singleCharWildCard, string pattern, bool caseSensitive)
		{
			this.wildcard = wildcard;
			this.singleCharWildCard = singleCharWildCard;
			this.caseSensitive = caseSensitive;
			this.Pattern = pattern;
		}

		public PatternMatch(string pattern, bool caseSensitive)
			: this('*', '?', pattern, caseSensitive)
		{
		}

		public char Wildcard
		{
			get { return this.wildcard; }
			set { this.wildcard = value; }
		}

		public char SingleCharWildCard
		{
			get { return this.singleCharWildCard; }
			set { this.singleCharWildCard = value; }
		}

		public string Pattern
		{
			get
			{
				return this.pattern;
			}
			set
			{
				this.origPattern = value;
				if (this.caseSensitive)
				{
					this.pattern = value;
				}
				else
				{
					this.pattern = value.ToLower();
				}

				this.patternLength = this.pattern.Length;
				this.ParsePattern();
			}
		}

		public bool CaseSensitive
		{
			get
			{
				return this.caseSensitive;
			}
			set
			{
				if (value != this.caseSensitive)
				{
					this.caseSensitive = value;
					// Re-running the Pattern setter re-lowercases (or not) and re-parses with the
					// new setting.
					this.Pattern = this.origPattern;
				}
			}
		}

		private void ParsePattern()
		{
			int charPos;
			char curChar, lastChar;
			bool leftWildcard = false, rightWildcard = false, midWildcard = false;
			string curString;
			ArrayList segmentList = new ArrayList(50);

			// segmentCount counts both wildcard segments and literal runs, e.g. "a*b?c" gives
			// segments "a", "*", "b", "?", "c" and a count of 5.
			this.segmentCount = 0;
			this.segments = null;

			if (this.patternLength < 1)
			{
				this.compareType = CompareType.CompareExact;
				return;
			}

			// Starting from '\0' makes the first literal character open a new segment in the
			// count.
			lastChar = '\0';
			curString = "";

			for (charPos = 0; charPos < this.pattern.Length; charPos++)
			{
				curChar = this.pattern[charPos];

				if (curChar == this.wildcard || curChar == this.singleCharWildCard)
				{
					// Consecutive multi-character wildcards collapse into one segment, so "a**b"
					// parses like "a*b".
					if (curChar != this.wildcard || lastChar != this.wildcard)
					{
						if (curString.Length > 0)
						{
							segmentList.Add(curString);
							curString = "";
						}
						segmentList.Add(curChar.ToString());
						this.segmentCount++;
					}

					// A wildcard at the last index sets rightWildcard, and one at index 0 sets
					// leftWildcard; a one-character pattern "*" takes only the index 0 branch.
					if (charPos > 0 && charPos < this.patternLength - 1)
					{
						midWildcard = true;
					}
					else if (charPos == 0)
					{
						leftWildcard = true;
					}
					else
					{
						rightWildcard = true;
					}
				}
				else
				{
					if (lastChar == this.wildcard || lastChar == this.singleCharWildCard || lastChar == '\0')
					{
						this.segmentCount++;
						curString += curChar.ToString();
					}
					else
					{
						curString += curChar.ToString();
					}
				}

				lastChar = curChar;
			}

			if (curString.Length > 0)
			{
				segmentList.Add(curString);
			}

			// Single-character wildcards at either end, or any wildcard inside the pattern, force
			// segment matching. For "*abc*" the test becomes a substring search for "abc". A lone
			// "*" becomes a suffix test for "", which every input passes.
			if (!midWildcard && this.pattern[0] != this.singleCharWildCard && this.pattern[this.patternLength - 1] != this.singleCharWildCard)
			{
				if (leftWildcard && rightWildcard)
				{
					this.compareType = CompareType.CompareMid;
					this.pattern = this.pattern.Substring(1, this.pattern.Length - 2);
					this.patternLength = this.pattern.Length;
				}
				else if (leftWildcard)
				{
					this.compareType = CompareType.CompareRight;
					this.pattern = this.pattern.Substring(1);
					this.patternLength = this.pattern.Length;
				}
				else if (rightWildcard)
				{
					this.compareType = CompareType.CompareLeft;
					this.pattern = this.pattern.Substring(0, this.pattern.Length - 1);
					this.patternLength = this.pattern.Length;
				}
				else
				{
					this.compareType = CompareType.CompareExact;
				}
				// The shortcut comparisons do not use segments, so the count is cleared.
				this.segmentCount = 0;
			}
			else
			{
				this.segments = (string[])segmentList.ToArray(typeof(string));
				this.compareType = CompareType.ComparePattern;
			}
		}

		public bool IsMatch(string compareString)
		{
			if (this.caseSensitive)
			{
				this.compareString = compareString;
			}
			else
			{
				this.compareString = compareString.ToLower();
			}
			// The length is taken from the input as passed, before any lowercasing.
			this.compareStringLength = compareString.Length;

			switch (this.compareType)
			{
				case CompareType.ComparePattern:
					return this.IsSegmentMatch(0, 0);
				case CompareType.CompareExact:
					return this.compareString.Equals(this.pattern);
				case CompareType.CompareLeft:
					return this.compareString.StartsWith(this.pattern);
				case CompareType.CompareRight:
					return this.compareString.EndsWith(this.pattern);
				case CompareType.CompareMid:
					return (this.compareString.IndexOf(this.pattern) >= 0);
			}

			return false;
		}

		private bool IsSegmentMatch(int startPos, int segIndex)
		{
			string curSegment;
			int segmentLength;

			// Success needs both every segment and the whole input to be consumed.
			if (segIndex >= this.segmentCount && startPos >= this.compareStringLength)
			{
				return true;
			}

			// Segments are used up but input remains, so only a trailing multi-character wildcard
			// can still absorb the rest.
			if (segIndex >= this.segmentCount)
			{
				if (this.segments[segIndex - 1].Equals(Convert.ToString(this.wildcard)))
				{
					return true;
				}
				return false;
			}

			curSegment = this.segments[segIndex];
			segmentLength = curSegment.Length;

			if (curSegment.Equals(Convert.ToString(this.wildcard)))
			{
				segIndex++;
				// The bound includes the input length so the wildcard can match an empty run. For
				// "a*c" against "abc", the match after "a" fails at position 1 and succeeds at
				// position 2.
				for (; startPos <= this.compareStringLength; startPos++)
				{
					if (IsSegmentMatch(startPos, segIndex))
						return true;
				}

				return false;
			}
			else if (curSegment.Equals(Convert.ToString(this.singleCharWildCard)))
			{
				// A single-character wildcard consumes exactly one character and fails at the end
				// of the input.
				if (startPos < this.compareStringLength)
				{
					startPos++;
					segIndex++;
					return IsSegmentMatch(startPos, segIndex);
				}

				return false;
			}
			else if (startPos + segmentLength <= this.compareStringLength && this.compareString.Substring(startPos, segmentLength).Equals(curSegment))
			{
				startPos += segmentLength;
				segIndex++;
				return IsSegmentMatch(startPos, segIndex);
			}

			return false;
		}

		private enum CompareType
		{
			ComparePattern,
			CompareExact,
			CompareLeft,
			CompareRight,
			CompareMid
		}
	}
}
