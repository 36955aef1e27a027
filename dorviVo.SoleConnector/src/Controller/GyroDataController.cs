/*
 * Parses one JSON message of rotation readings and keeps the newest three-value sample for each
 * sole, so the base class can forward it to the registered callback. DelegatedDataReceived in the
 * base class passes each raw string to UpdateLatestData. UpdateLatestData walks the tokens and
 * collects the data array, the sole id and the timestamp. On success it writes them into the left
 * or right buffer under that side's lock. A message of another dataset, with a wrong value count
 * or an unknown sole id, yields null and is not forwarded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using dorviVo.Base;
using DrariDex;

namespace dorviVo.SoleConnector.Controller
{
    public  class GyroDataController : DataController, IGyroDataController
    {
        public GyroDataController(ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Returns DelegatedDataReceived as the receive delegate only after a callback has been set
        /// through SetDataCallback; before that it returns null, so the callback must be registered
        /// first.
        /// </summary>
        public GyroDataReceivedDelegate GetGyroDataReceivedDelegate()
        {
            return GetDataReceivedDelegate() != null ? DelegatedDataReceived : (GyroDataReceivedDelegate) null;
        }

        private long LatestGyroDataLeftTimestamp = 0;
        private long LatestGyroDataRightTimestamp = 0;
        /// <summary>
        /// Only indices 0 to 2 are ever written; the rest stay zero. The returned tuple holds this
        /// same array, so the next reading for that sole overwrites what an earlier caller
        /// received.
        /// </summary>
        private readonly int[] LatestGyroDataLeft = new int[12];
        private readonly int[] LatestGyroDataRight = new int[12];
        private readonly object latestGyroDataLeftLock = new object();
        private readonly object latestGyroDataRightLock = new object();

        protected override (bool rightSole, long timestamp, int[] data)? UpdateLatestData(string jsonData)
        {
            JsonTextReader reader = new JsonTextReader(new StringReader(jsonData));

            //tag and count
            reader.Read();
            // After these two reads the reader stands on the first property of the top-level
            // object, so the dataset name must come first; any other first property makes the
            // method return null.
            reader.Read();

            if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Gyro_Dataset))
            {
                List<int> data = new List<int>(3);
                // Both stay 0 if the message lacks them; an id of 0 is then compared with the side
                // constants as it is.
                long id = 0, timestamp = 0;

                //read gyro data, sole id and timestamp from json
                while (reader.Read())
                {
                    // Start and end tokens carry no value and are skipped; matching ignores
                    // nesting depth, so these property names are found anywhere in the message.
                    if (reader.Value != null)
                    {
                        if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Gyro_Data))
                        {
                            //start of the data array
                            reader.Read();
                            if (reader.TokenType.Equals(JsonToken.StartArray))
                            {
                                //add all the data in the array to a list
                                while (reader.Read() && !reader.TokenType.Equals(JsonToken.EndArray))
                                {
                                    // Text that is not an integer makes int.Parse throw out of the
                                    // method. A repeated data property appends to the same list,
                                    // e.g. two arrays of three give six values, which the count
                                    // check below rejects.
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

                if (data.Count == 3)
                {
                    if (id == GarrovanConfig.Sole_Id_Left)
                    {
                        lock (latestGyroDataLeftLock)
                        {
                            data.CopyTo(LatestGyroDataLeft);
                            LatestGyroDataLeftTimestamp = timestamp;
                        }
                        return (false, LatestGyroDataLeftTimestamp, LatestGyroDataLeft);
                    }
                    else if (id == GarrovanConfig.Sole_Id_Right)
                    {
                        lock (latestGyroDataRightLock)
                        {
                            data.CopyTo(LatestGyroDataRight);
                            LatestGyroDataRightTimestamp = timestamp;
                        }
                        return (true, LatestGyroDataRightTimestamp, LatestGyroDataRight);
                    }
                }
            }

            return null;
        }
    }
}
