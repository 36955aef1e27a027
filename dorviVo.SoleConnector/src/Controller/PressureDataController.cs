/*
 * Turns one JSON message into the latest pressure frame for the left or the right sole.
 * UpdateLatestData checks that the message's second token is the configured pressure dataset key.
 * It then scans the rest of the message for a data array, a sole id and a timestamp. A frame of
 * exactly twelve integers is copied, under a per-sole lock, into that sole's buffer, which is
 * returned with the side flag and timestamp; anything else yields null.
 * GetPressureDataReceivedDelegate wraps the base DelegatedDataReceived as the typed callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using dorviVo.Base;

namespace dorviVo.SoleConnector.Controller
{
    public class PressureDataController : DataController, IPressureDataController
    {
        /// <summary>
        /// Separate locks let left and right frames update concurrently; each covers its sole's
        /// array and timestamp as one unit.
        /// </summary>
        private readonly object latestPressureDataLeftLock = new object();
        private readonly object latestPressureDataRightLock = new object();

        private long latestPressureDataLeftTimestamp;
        private long latestPressureDataRightTimestamp;

        /// <summary>
        /// Each buffer holds a full twelve-value frame and is reused for every update of that sole.
        /// </summary>
        private readonly int[] latestPressureDataLeft = new int[12];
        private readonly int[] latestPressureDataRight = new int[12];

        public PressureDataController(ILogger logger) : base(logger) { }

        /// <summary>
        /// Returns null unless the base GetDataReceivedDelegate returns a delegate, in which case
        /// DelegatedDataReceived is wrapped in the typed form.
        /// </summary>
        public DrariDex.PressureDataReceivedDelegate GetPressureDataReceivedDelegate()
        {
            Delegate receivedDelegate = GetDataReceivedDelegate();

            if (receivedDelegate != null)
            {
                return new DrariDex.PressureDataReceivedDelegate(DelegatedDataReceived);
            }

            return null;
        }

        protected override (bool rightSole, long timestamp, int[] data)? UpdateLatestData(string jsonData)
        {
            var jsonReader = new JsonTextReader(new StringReader(jsonData));

            // The opening token is consumed first; if the next token is not the pressure dataset
            // key, nothing more is read and the result is null.
            jsonReader.Read();

            jsonReader.Read();

            if (jsonReader.TokenType.Equals(JsonToken.PropertyName) && jsonReader.Value.Equals(GarrovanConfig.Pressure_Dataset))
            {
                List<int> receivedPressureData = new List<int>(12);

                long soleID = 0;

                long timestamp = 0;

                // Reading runs to the end of the message, so matching keys inside nested objects
                // also count, and data from two arrays accumulates in one list.
                while (jsonReader.Read())
                {
                    if (jsonReader.Value != null)
                    {
                        if (jsonReader.TokenType.Equals(JsonToken.PropertyName) && jsonReader.Value.Equals(GarrovanConfig.Pressure_Data))
                        {
                            jsonReader.Read();

                            if (jsonReader.TokenType.Equals(JsonToken.StartArray))
                            {
                                while (jsonReader.Read() && (!jsonReader.TokenType.Equals(JsonToken.EndArray)))
                                {
                                    // Parsing goes through the token's text, so integer tokens
                                    // pass, while a float token such as 2.5 makes Int32.Parse
                                    // throw FormatException.
                                    receivedPressureData.Add(Int32.Parse(jsonReader.Value.ToString()));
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

                // A frame must have exactly twelve values; eleven or thirteen, for example, fall
                // through to null and leave both buffers untouched.
                if (receivedPressureData.Count == 12)
                {
                    // When the id matches neither configured sole id, including the default of 0
                    // when the key is absent, no buffer changes and null is returned.
                    if (soleID == GarrovanConfig.Sole_Id_Left)
                    {
                        lock (latestPressureDataLeftLock)
                        {
                            receivedPressureData.CopyTo(latestPressureDataLeft);

                            latestPressureDataLeftTimestamp = timestamp;

                            // The returned array is the shared field, so its contents change when
                            // the next left frame arrives.
                            return (false, latestPressureDataLeftTimestamp, latestPressureDataLeft);
                        }
                    }
                    else if (soleID == GarrovanConfig.Sole_Id_Right)
                    {
                        lock (latestPressureDataRightLock)
                        {
                            receivedPressureData.CopyTo(latestPressureDataRight);

                            latestPressureDataRightTimestamp = timestamp;

                            return (true, latestPressureDataRightTimestamp, latestPressureDataRight);
                        }
                    }
                }
            }

            return null;
        }
    }
}
