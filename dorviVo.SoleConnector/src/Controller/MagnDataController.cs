/*
 * Turns one JSON message into the latest magn reading for the left or the right sole.
 * UpdateLatestData requires the message's first property to be the configured dataset key, and
 * then collects an integer array, a sole id and a timestamp from the tokens after it. It accepts
 * exactly three values and copies them into the buffer for the matching sole under that sole's
 * lock. It then returns the side, the timestamp and the buffer, and returns null for anything
 * else. GetMagnDataReceivedDelegate exposes the base class's DelegatedDataReceived as the typed
 * callback.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using dorviVo.Base;

namespace dorviVo.SoleConnector.Controller
{
    public class MagnDataController : DataController, IMagnDataController
    {
        /// <summary>
        /// Each sole has its own lock, so a left update never waits on a right update; each lock
        /// guards its sole's array and timestamp together.
        /// </summary>
        private readonly object latestMagnDataLeftLock = new object();
        private readonly object latestMagnDataRightLock = new object();

        private long LatestMagnDataLeftTimestamp;
        private long LatestMagnDataRightTimestamp;

        /// <summary>
        /// The buffers have twelve slots, but only three values are ever copied in, so elements 3
        /// to 11 are not written by this class and stay zero.
        /// </summary>
        private readonly int[] LatestMagnDataLeft = new int[12];
        private readonly int[] LatestMagnDataRight = new int[12];

        public MagnDataController(ILogger logger) : base(logger) { }

        /// <summary>
        /// The typed delegate is built only when the base GetDataReceivedDelegate returns non-null;
        /// otherwise callers get null.
        /// </summary>
        public DrariDex.MagnDataReceivedDelegate GetMagnDataReceivedDelegate()
        {
            Delegate receivedDelegate = GetDataReceivedDelegate();

            if (receivedDelegate != null)
            {
                return new DrariDex.MagnDataReceivedDelegate(DelegatedDataReceived);
            }

            return null;
        }

        protected override (bool rightSole, long timestamp, int[] data)? UpdateLatestData(string jsonData)
        {
            var jsonReader = new JsonTextReader(new StringReader(jsonData));

            // The first read takes the opening token and the second must land on the dataset key;
            // an empty string leaves TokenType as None, so the method returns null.
            jsonReader.Read();

            jsonReader.Read();

            if(jsonReader.TokenType.Equals(JsonToken.PropertyName) && jsonReader.Value.Equals(GarrovanConfig.Magn_Dataset))
            {
                List<int> receivedMagnData = new List<int>(3);

                long soleID = 0;

                // Sole id and timestamp default to 0 when their keys are missing or hold
                // non-integer tokens.
                long timestamp = 0;

                // Every remaining token is scanned to the end, so keys match at any nesting depth,
                // a repeated id or timestamp overwrites the earlier one, and a second data array
                // appends to the list.
                while (jsonReader.Read())
                {
                    // Tokens without a value, such as object or array boundaries, are skipped.
                    if(jsonReader.Value != null)
                    {
                        if (jsonReader.TokenType.Equals(JsonToken.PropertyName) && jsonReader.Value.Equals(GarrovanConfig.Magn_Data))
                        {
                            jsonReader.Read();

                            if (jsonReader.TokenType.Equals(JsonToken.StartArray))
                            {
                                while (jsonReader.Read() && (!jsonReader.TokenType.Equals(JsonToken.EndArray)))
                                {
                                    // Each element's text goes through Int32.Parse, so "1.5"
                                    // throws FormatException and a value above int range throws
                                    // OverflowException.
                                    receivedMagnData.Add(Int32.Parse(jsonReader.Value.ToString()));
                                }
                            }
                        }
                        else if (jsonReader.TokenType.Equals(JsonToken.PropertyName) && jsonReader.Value.Equals(GarrovanConfig.Sole_Id))
                        {
                            jsonReader.Read();

                            if (jsonReader.TokenType.Equals(JsonToken.Integer))
                            {
                                soleID = (long)jsonReader.Value;
                            }
                        }
                        else if (jsonReader.TokenType.Equals(JsonToken.PropertyName) && jsonReader.Value.Equals(GarrovanConfig.Timestamp))
                        {
                            jsonReader.Read();

                            if (jsonReader.TokenType.Equals(JsonToken.Integer))
                            {
                                timestamp = (long)jsonReader.Value;
                            }
                        }
                    }
                }

                // For example, [4, -2, 9] with the left id fills slots 0 to 2 and yields (false,
                // timestamp, buffer); two or four values return null.
                if (receivedMagnData.Count == 3)
                {
                    if (soleID == GarrovanConfig.Sole_Id_Left)
                    {
                        lock (latestMagnDataLeftLock)
                        {
                            receivedMagnData.CopyTo(LatestMagnDataLeft);

                            LatestMagnDataLeftTimestamp = timestamp;

                            // The tuple carries the field itself rather than a copy, so the next
                            // left update overwrites the array the caller is holding.
                            return (false, LatestMagnDataLeftTimestamp, LatestMagnDataLeft);
                        }
                    }
                    else if (soleID == GarrovanConfig.Sole_Id_Right)
                    {
                        lock (latestMagnDataRightLock)
                        {
                            receivedMagnData.CopyTo(LatestMagnDataRight);

                            LatestMagnDataRightTimestamp = timestamp;

                            return (true, LatestMagnDataRightTimestamp, LatestMagnDataRight);
                        }
                    }
                }
            }

            return null;

        }
    }
}
