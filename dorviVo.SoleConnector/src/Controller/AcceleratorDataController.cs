/*
 * Reads acceleration messages in JSON and keeps the latest three-axis sample for each sole,
 * handing it back to DataController for delivery. Each raw string from DelegatedDataReceived goes
 * through UpdateLatestData. That method scans the token stream for the data array, sole id and
 * timestamp, then stores them in the matching side's buffer under that side's lock. The result is
 * null for another dataset, for a count other than three or for an unmatched sole id, and then
 * nothing reaches the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using dorviVo.Base;
using DrariDex;

namespace dorviVo.SoleConnector.Controller
{
    public class AcceleratorDataController : DataController, IAcceleratorDataController
    {
        public AcceleratorDataController(ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Returns null until SetDataCallback has supplied a callback, so the callback must be
        /// registered before this delegate is requested.
        /// </summary>
        public AccelDataReceivedDelegate GetAccelDataReceivedDelegate()
        {
            return GetDataReceivedDelegate() != null ? DelegatedDataReceived : (AccelDataReceivedDelegate) null;
        }

        private long latestAccelDataLeftTimestamp = 0;
        private long latestAccelDataRightTimestamp = 0;
        /// <summary>
        /// Twelve slots, of which the parser fills only the first three; the tuple returned to the
        /// base class shares this array, so later readings for the same side change it in place.
        /// </summary>
        private readonly int[] latestAccelDataLeft = new int[12];
        private readonly int[] latestAccelDataRight = new int[12];
        private readonly object latestAccelDataLeftLock = new object();
        private readonly object latestAccelDataRightLock = new object();

        protected override (bool rightSole, long timestamp, int[] data)? UpdateLatestData(string jsonData)
        {
            JsonTextReader reader = new JsonTextReader(new StringReader(jsonData));

            //tag and count
            reader.Read();
            // The second read lands on the first property name of the outer object; the message is
            // accepted only if that name is the acceleration dataset.
            reader.Read();

            if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Accel_Dataset))
            {
                List<int> data = new List<int>(3);
                // Both stay 0 when the message lacks them or gives a non-integer token; an id of 0
                // is then compared with the side constants unchanged.
                long id = 0, timestamp = 0;

                //read accel data, sole id and timestamp from json
                while (reader.Read())
                {
                    // Tokens without a value, such as object and array boundaries, are passed
                    // over, and property names match at any nesting depth.
                    if (reader.Value != null)
                    {
                        if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Accel_Data))
                        {
                            //start of the data array
                            reader.Read();
                            if (reader.TokenType.Equals(JsonToken.StartArray))
                            {
                                //add all the data in the array to a list
                                while (reader.Read() && !reader.TokenType.Equals(JsonToken.EndArray))
                                {
                                    // int.Parse throws on an element that is not integer text, so
                                    // the method ends with an exception rather than returning
                                    // null.
                                    data.Add(int.Parse(reader.Value.ToString()));
                                }
                            }
                        }
                        else if (reader.TokenType.Equals(JsonToken.PropertyName) &&
                                 reader.Value.Equals(GarrovanConfig.Sole_Id))
                        {
                            reader.Read();
                            if (reader.TokenType.Equals(JsonToken.Integer))
                            {
                                id = (long) reader.Value;
                            }
                        }
                        else if (reader.TokenType.Equals(JsonToken.PropertyName) &&
                                 reader.Value.Equals(GarrovanConfig.Timestamp))
                        {
                            reader.Read();
                            if (reader.TokenType.Equals(JsonToken.Integer))
                            {
                                timestamp = (long) reader.Value;
                            }
                        }
                    }
                }

                // Exactly three values are required: an array of two, or two arrays of three
                // giving six values, is discarded without touching the stored sample.
                if (data.Count == 3)
                {
                    if (id == GarrovanConfig.Sole_Id_Left)
                    {
                        lock (latestAccelDataLeftLock)
                        {
                            data.CopyTo(latestAccelDataLeft);
                            latestAccelDataLeftTimestamp = timestamp;
                        }
                        return (false, latestAccelDataLeftTimestamp, latestAccelDataLeft);
                    }
                    else if (id == GarrovanConfig.Sole_Id_Right)
                    {
                        lock (latestAccelDataRightLock)
                        {
                            data.CopyTo(latestAccelDataRight);
                            latestAccelDataRightTimestamp = timestamp;
                        }
                        return (true, latestAccelDataRightTimestamp, latestAccelDataRight);
                    }
                }
            }
            
            return null;
        }
    }
}
