/*
 * Holds SDP text as a list of lines split on \r\n and edits it in place: one method sets a media
 * section's b=AS line, the other merges parameters into a codec's a=fmtp line. Both treat a media
 * section as the lines from its m= line to the next m= line or the end, search only inside it, and
 * replace a matching line or insert a new one. ToString joins the lines with \r\n again, so
 * untouched lines come back unchanged.
 */
using System;
using Solrarel;
using Solrarel.Diagnostics;
using System.Linq;
using System.Collections.Generic;

namespace solrarel
{
	public class SDP
	{
		private List<String> lines_;

		public SDP(String sdp)
		{
			// Empty entries are kept so the join in ToString rebuilds the same text; a trailing
			// \r\n gives an empty last entry.
			lines_ = sdp.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
        }

		override public string ToString()
		{
			return String.Join("\r\n", lines_);
		}

		/// <summary>
		/// Update the bandwidth value set for the specified type of media
		/// </summary>
	    public void SetMediaBandwidth(String mediaType, uint bitrateKbps)
		{
			// A prefix match: "audio" finds the first line beginning "m=audio", and only that
			// first section is edited.
			Predicate<String> mLinePredicate = x => x.StartsWith("m=" + mediaType);

			// Find the entry for this media type i.e. find "m=audio" or "m=video "
			int mLineIndex = lines_.FindIndex(mLinePredicate);	
			if(mLineIndex == -1)
			{
				Log.Error($"Didn't find mediaType {mediaType}");
				return;
			}
			
			// Find the beginning of the next media description (or the end of the SDP, if it is the last media in the SDP)
			int nextMediaLineIndex = lines_.FindIndex(mLineIndex + 1, x => x.StartsWith("m="));
			if (nextMediaLineIndex == -1) {
				nextMediaLineIndex = lines_.Count;
            }

			// The portion of the SDP between the start of the m line for this media type and the next m line (or the end of the SDP)
			int mDescriptionRange = nextMediaLineIndex - mLineIndex;

			// Find the "c" line within the media description
			int cLineIndex = lines_.FindIndex(mLineIndex + 1, mDescriptionRange - 1, x => x.StartsWith("c"));
			// The c search covers the lines after the m line up to the one before the next m line;
			// with m= at 5 and the next m= at 12 that is 6 to 11.
			if (cLineIndex == -1) {
				Log.Error("No c line found in SDP.");
				return;
			}

			// The portion of the SDP between the c line for this media type and the next m line (or the end of the SDP)
			int cDescriptionRange = nextMediaLineIndex - cLineIndex;

			// Find the "b" line within the media description - this may or may not exist
			int bLineIndex = lines_.FindIndex(cLineIndex + 1, cDescriptionRange - 1, x => x.StartsWith("b"));

			// The b search starts after the c line: with c= at 7 and the next m= at 12 it covers 8
			// to 11. A rate of 500 gives "b=AS:500".
			var newBLine = $"b=AS:{bitrateKbps}";

			// A missing b line is inserted right after the c line; an existing one is overwritten,
			// so repeated calls leave a single line.
			if (bLineIndex == -1)
			{
				// No existing bandwith entry, insert a new entry
				lines_.Insert(cLineIndex + 1, newBLine);
			}
			else {
				// Replace the existing bandwidth entry
				lines_[bLineIndex] = newBLine;
            }
        }

		public enum Codec { VP8, H264, Opus }

		private string NameAndClockRateForCodec(Codec codec)
        {
			switch (codec)
            {
				case Codec.VP8:		return "VP8/90000";
				case Codec.H264:	return "H264/90000";
				case Codec.Opus:	return "opus/48000/2";
				default:				throw new ArgumentOutOfRangeException(nameof(codec));
            }
        }

		/// <summary>
		/// Updates the format parameters used by the specified codec.
		/// 
		/// This method handles the SDP entries for "fmtp" and cannot be used to update parameters relating to "rtcp-fb".
		/// </summary>
		/// <param name="codec">Codec whose format parameters will be updated.</param>
		/// <param name="parametersToUpdate">Keys are the name of the parameter being updated, Values are the new values of the parameter.</param>
		public void UpdateFormatParameters(Codec codec, Dictionary<String, String> parametersToUpdate)
		{
			var codecName = NameAndClockRateForCodec(codec);

			// Find the entry for this codec in the rtpmap section
			Predicate<String> rtpMapPredicate = x => x.StartsWith("a=rtpmap:") && x.EndsWith(codecName); 
			// Matched on the line's end and case-sensitively, e.g. "a=rtpmap:111 opus/48000/2" for
			// Opus; only the first match in the whole SDP is used, and no match leaves the SDP
			// unchanged.
			int rtpMapIndex = lines_.FindIndex(rtpMapPredicate);
			if (rtpMapIndex == -1)
			{
				Log.Debug($"Didn't find rtpmap for codec {codecName}");
				return;
			}

			// Find the payload type for this codec.
			// The rtpmap is of the form "a=rtpmap:<payload type> <codec name>/<clock rate>[/<encoding parameters>]"
			var payloadType = lines_[rtpMapIndex].Split(new string[] { "a=rtpmap:", codecName, " " }, StringSplitOptions.RemoveEmptyEntries);
			// Cutting away the prefix, the codec name and spaces leaves the payload type:
			// "a=rtpmap:96 VP8/90000" gives ["96"].
			if (payloadType.Length < 1)
			{
				Log.Error($"Failed to parse payload type from rtpmap for codec {codecName}");
				return;
			}

			// Find the media description this rtpmap entry is a part of
			Predicate<string> mLinePredicate = x => x.StartsWith("m");
			// Searches backward from the line before the rtpmap for one starting with "m", which
			// is the section that holds it.
			var mLineIndex = lines_.FindLastIndex(rtpMapIndex - 1, rtpMapIndex - 1, mLinePredicate);
			if (mLineIndex == -1)
			{
				Log.Error("Couldn't find media description this is part of.");
				return;
			}

			// Find the end of this media description (the next m= line). If this is the last media description in the sdp, we use the end of the SDP
			var nextMediaLineIndex = lines_.FindIndex(mLineIndex + 1, mLinePredicate);
			// For the last section the end is Count - 1: when the SDP ends with \r\n that entry is
			// the empty one, and inserting there keeps a new fmtp line before it so the text still
			// ends with \r\n.
			var mDescriptionEnd = nextMediaLineIndex == -1 ? lines_.Count - 1 : nextMediaLineIndex;

			// Find the fmtp line for this RTP payload type within the specified media description
			var fmtpPrefix = "a=fmtp:" + payloadType[0]; 
			var fmtpLineIndex = lines_.FindIndex(mLineIndex, mDescriptionEnd - mLineIndex, x => x.StartsWith(fmtpPrefix));

			var updatedParameters = new Dictionary<String, String>();

			// If there is already an fmtp line for this codec, parse out the parameters so we can update them rather than blowing them away.
			if (fmtpLineIndex != -1)
			{
				// The fmtp parameter string is a list of "key=value" pairs separated by a semicolon, e.g. "a=fmtp:98 maxplaybackrate=48000;stereo=1;useinbandfec=1"
				var parameterPairs = lines_[fmtpLineIndex].Remove(0, fmtpPrefix.Count()).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

				// Space also separates because the rebuilt line joins pairs with "; ", so pairs
				// parsed from it can start with a space.
				var pairSeparators = new[] { "=", " " } ;

				foreach (var p in parameterPairs)
				{
					// Only the first "=" ends the name: a value may hold more, as base64 does.
					var pair = p.Split(pairSeparators, 2, StringSplitOptions.RemoveEmptyEntries);

                    if (pair.Count() != 2) {
						Log.Debug($"Didn't get 2 items after splitting fmtp pair string {p}. Got {pair.Count()}.");
						continue;
					}

					// A name seen twice keeps its last value.
					updatedParameters[pair[0]] = pair[1];
				}
			}

			// Update the parameters that we were asked to
            foreach (var (key, value) in parametersToUpdate)
            {
				// Requested values override parsed ones: existing "stereo=1;useinbandfec=1" with
				// stereo set to "0" keeps useinbandfec=1 and yields stereo=0.
				updatedParameters[key] = value;
            }

			// Rebuild the final fmtp parameter string
			var parameterList = String.Join("; ", updatedParameters.Select(x => x.Key + "=" + x.Value));
			// With nothing parsed and nothing requested, the line is just the prefix followed by
			// one space.
			var fmtpString = fmtpPrefix + " " + parameterList;

			// Update the SDP

			if (fmtpLineIndex == -1)
			{
				// There was not an existing fmtp line for this codec, insert a new line after the final existing property for this media type
				lines_.Insert(mDescriptionEnd, fmtpString);
			}
			else {
				// Replace the existing fmtp line
				lines_[fmtpLineIndex] = fmtpString;
            }
        }
	}
}
