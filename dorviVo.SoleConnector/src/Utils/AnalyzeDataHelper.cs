/*
 * Parses JSON messages from the soles: each method pulls a few named properties out of a
 * JsonTextReader stream and packs them into arrays, tuples, a status object or a single number.
 * Every method moves the reader forward until it ends or, in some methods, until the wanted value
 * is found, and the reader is never rewound. Property names are compared with values from
 * GarrovanConfig. A value is taken only when the token right after the name has the expected JSON
 * type; otherwise that token is passed over and the defaults stand.
 */
using Newtonsoft.Json;
using dorviVo.Base.SoleConnector;
using dorviVo.SoleConnector.Controller;
using System;

namespace dorviVo.SoleConnector.Utils
{
    public static class AnalyzeDataHelper
    {
        /// <summary>
        /// Returns two five-slot arrays, the first for the secondary unit and the second for the
        /// primary one, each laid out as product id, side marker (2 for secondary, 1 for primary),
        /// then up to three firmware version numbers; slots never seen stay 0.
        /// </summary>
        public static (int[], int[]) AnalyzeFirmwareInfoDataset(JsonTextReader reader)
        {
            int[][] returnArray = { new int[5], new int[5] };
            // Which array the next firmware version belongs to; it stays -1 until an Info_Primary
            // or Info_Secondary name appears, so a version list applies to the most recent of
            // those markers seen before it.
            int index = -1;
            while (reader.Read())
            {
                // Structural tokens such as object and array starts carry no value, so only names
                // and scalars get past this check.
                if (reader.Value != null)
                {
                    if (reader.TokenType.Equals(JsonToken.PropertyName))
                    {
                        if (reader.Value.Equals(GarrovanConfig.Info_Primary))
                        {
                            index = 1;
                            returnArray[index][1] = 1;
                        }
                        else if (reader.Value.Equals(GarrovanConfig.Info_Secondary))
                        {
                            index = 0;
                            returnArray[index][1] = 2;
                        }
                        else if (reader.Value.Equals(GarrovanConfig.Product_Id))
                        {
                            reader.Read();
                            if (reader.TokenType.Equals(JsonToken.Integer))
                            {
                                // The product id is not tied to a side: the last integer
                                // Product_Id seen overwrites slot 0 of both arrays.
                                int productId = int.Parse(reader.Value.ToString());
                                returnArray[0][0] = productId;
                                returnArray[1][0] = productId;
                            }
                        }
                        else if (reader.Value.Equals(GarrovanConfig.Firmware_Version))
                        {
                            reader.Read();
                            if (reader.TokenType.Equals(JsonToken.StartArray))
                            {
                                // Collects every element up to the closing bracket; an element
                                // whose text is not an integer makes int.Parse throw
                                // FormatException, which ends the whole parse.
                                System.Collections.Generic.List<int> firmwareInfo = new System.Collections.Generic.List<int>();
                                while (reader.Read())
                                {
                                    if (reader.TokenType.Equals(JsonToken.EndArray))
                                        break;
                                    else
                                    {
                                        firmwareInfo.Add(int.Parse(reader.Value.ToString()));
                                    }
                                }
                                // A version list that arrives before either side marker is read
                                // and dropped.
                                if (index >= 0)
                                {
                                    // Only the first three elements are kept; for example [1, 4,
                                    // 2, 7] stores 1, 4, 2 in slots 2 to 4, and a two-element list
                                    // leaves slot 4 at 0.
                                    for (int i = 0; i < firmwareInfo.Count && i < 3; i++)
                                    {
                                        returnArray[index][2 + i] = firmwareInfo[i];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return (returnArray[0], returnArray[1]);
        }

        /// <summary>
        /// Returns the string value of the last Mac_Address property in the stream, or the
        /// zero-filled default when none is found or its value is not a JSON string.
        /// </summary>
        public static string AnalyzeSecondaryInfoDataset(JsonTextReader reader)
        {
            string mac = "000000000000";

            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Mac_Address))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.String))
                        {
                            mac = reader.Value.ToString();
                        }
                    }
                }
            }

            return mac;
        }

        /// <summary>
        /// Builds a SoleDeviceStatus from a Status_Primary object (battery and charging for the
        /// left side) and a Status_Secondary object (battery, charging and sole state for the right
        /// side); any value that is absent or of the wrong JSON type keeps its default of 0, false
        /// or Unknown.
        /// </summary>
        public static SoleDeviceStatus AnalyzeStatusDataset(JsonTextReader reader, bool requestState)
        {
            long batteryInfoLeft = 0;
            long batteryInfoRight = 0;
            bool chargingInfoLeft = false;
            bool chargingInfoRight = false;
            LeftSoleStatusEnum soleStatus = LeftSoleStatusEnum.Unknown;
            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    // With requestState set, the first valued token starts a scan for
                    // Interaction_State that ends on that property or when tokens run out; nothing
                    // read during the scan, including any status object before it, is checked for
                    // status fields.
                    if (requestState)
                    {
                        while (requestState)
                        {
                            if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Interaction_State))
                            {
                                reader.Read();
                                // The cast throws InvalidCastException unless the token after the
                                // name is an integer, which Json.NET boxes as long.
                                _ = (long)reader.Value;
                                requestState = false;
                            }
                            else if (!reader.Read())
                                requestState = false;
                        }
                    }
                    else
                    {
                        if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Status_Primary))
                        {
                            // Reads fields until the first EndObject, so a nested object inside
                            // the status block would end this scan at its own closing brace; the
                            // secondary block below works the same way.
                            while (reader.Read() && !reader.TokenType.Equals(JsonToken.EndObject))
                            {
                                if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Battery_Info))
                                {
                                    reader.Read();
                                    if (reader.TokenType.Equals(JsonToken.Integer))
                                    {
                                        batteryInfoLeft = (long)reader.Value;
                                    }
                                }
                                else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Charging_Info))
                                {
                                    reader.Read();
                                    if (reader.TokenType.Equals(JsonToken.Boolean))
                                    {
                                        chargingInfoLeft = (bool)reader.Value;
                                    }
                                }
                            }
                        }
                        else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Status_Secondary))
                        {
                            while (reader.Read() && !reader.TokenType.Equals(JsonToken.EndObject))
                            {
                                if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Battery_Info))
                                {
                                    reader.Read();
                                    if (reader.TokenType.Equals(JsonToken.Integer))
                                    {
                                        batteryInfoRight = (long)reader.Value;
                                    }
                                }
                                else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Charging_Info))
                                {
                                    reader.Read();
                                    if (reader.TokenType.Equals(JsonToken.Boolean))
                                    {
                                        chargingInfoRight = (bool)reader.Value;
                                    }
                                }
                                else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.SoleStatus_Info))
                                {
                                    reader.Read();
                                    if (reader.TokenType.Equals(JsonToken.Integer))
                                    {
                                        // Maps the raw state: 5 gives Idle, 20 gives BeingWorn,
                                        // and any other integer, 0 included, gives ChargingCradle;
                                        // only a missing or non-integer value leaves Unknown.
                                        switch ((long)reader.Value)
                                        {
                                            case 5:
                                                soleStatus = LeftSoleStatusEnum.Idle;
                                                break;
                                            case 20:
                                                soleStatus = LeftSoleStatusEnum.BeingWorn;
                                                break;
                                            default:
                                                soleStatus = LeftSoleStatusEnum.ChargingCradle;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            SoleDeviceStatus deviceStatus = new SoleDeviceStatus(batteryInfoLeft, batteryInfoRight, chargingInfoLeft, chargingInfoRight, soleStatus);
            return deviceStatus;
        }

        /// <summary>
        /// Returns the first integer Sync_DataSet value and stops reading there, leaving the rest
        /// of the stream unread; returns 0 when no such value exists.
        /// </summary>
        public static long AnalyzeSyncInfoDataset(JsonTextReader reader)
        {
            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Sync_DataSet))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Integer))
                        {
                            return (long)reader.Value;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Reports, per side, whether the record module is active, as a nullable pair in which null
        /// means no Sole_Id for that side was seen.
        /// </summary>
        public static (bool? isLeftInWipeMode, bool? isRightInWipeMode) AnalyzeRecordStatus(JsonTextReader reader)
        {
            // Carries the latest Record_Module_Active value forward so the following Sole_Id can
            // claim it; order matters, because each Sole_Id takes whatever flag was last seen, and
            // a Sole_Id read before any flag records false.
            bool isRecordModuleActive = false;
            bool? isLeftInWipeMode = null;
            bool? isRightInWipeMode = null;
            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Record_Module_Active))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Boolean))
                        {
                            isRecordModuleActive = (bool)reader.Value;
                        }
                    }
                    else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Sole_Id))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Integer))
                        {
                            // An id equal to neither constant is ignored, leaving both sides null.
                            if (((long)reader.Value).Equals(GarrovanConfig.Sole_Id_Left))
                            {
                                isLeftInWipeMode = isRecordModuleActive;
                            }
                            else if (((long)reader.Value).Equals(GarrovanConfig.Sole_Id_Right))
                            {
                                isRightInWipeMode = isRecordModuleActive;
                            }
                        }
                    }
                }
            }
            return (isLeftInWipeMode, isRightInWipeMode);
        }

        /// <summary>
        /// Gathers the sole id, the wipe-in-progress flag and the flash-empty flag in any order,
        /// keeping the last value of each, and decides afterwards which side they belong to.
        /// </summary>
        public static (bool? isLeftInFlaschWipeMode, bool? isRightInFlashWipeMode) AnalyzeFlashStatus(JsonTextReader reader)
        {
            long? soleHandle = null;
            bool? isWipeInProgress = null;
            bool? isFlashEmpty = null;
            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    if (reader.TokenType.Equals(JsonToken.PropertyName))
                    {
                        if (reader.Value.Equals(GarrovanConfig.Sole_Id))
                        {
                            reader.Read();
                            if (reader.TokenType.Equals(JsonToken.Integer))
                            {
                                soleHandle = (long)reader.Value;
                            }
                        }
                        else if (reader.Value.Equals(GarrovanConfig.Flash_WipeInProgress))
                        {
                            reader.Read();
                            if (reader.TokenType.Equals(JsonToken.Boolean))
                            {
                                isWipeInProgress = (bool)reader.Value;
                            }
                        }
                        else if (reader.Value.Equals(GarrovanConfig.Flash_IsEmpty))
                        {
                            reader.Read();
                            if (reader.TokenType.Equals(JsonToken.Boolean))
                            {
                                isFlashEmpty = (bool)reader.Value;
                            }
                        }
                    }
                }
            }

            // All three values are needed; if any is missing or had the wrong JSON type, both
            // sides come back null.
            if (soleHandle == null || isWipeInProgress == null || isFlashEmpty == null)
            {
                return (null, null);
            }

            bool? isLeftInWipeState = null, isRightInWipeState = null;
            // A side counts as wiped when no wipe is running and the flash reports empty:
            // in-progress false with empty true gives true, and any other pair gives false; the
            // side the id does not name stays null.
            if (soleHandle == GarrovanConfig.Sole_Id_Left)
            {
                isLeftInWipeState = !isWipeInProgress.Value && isFlashEmpty.Value;
            }
            if (soleHandle == GarrovanConfig.Sole_Id_Right)
            {
                isRightInWipeState = !isWipeInProgress.Value && isFlashEmpty.Value;
            }

            return (isLeftInWipeState, isRightInWipeState);
        }

        /// <summary>
        /// Returns Record_DataTransmitted as a whole percentage of 255, truncated toward zero, from
        /// the first integer value found, or 0 when there is none.
        /// </summary>
        public static long AnalyzeRecordStatusDataset(JsonTextReader reader)
        {
            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Record_DataTransmitted))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Integer))
                        {
                            // For example 128 gives 128 / 255 * 100 = 50.19..., stored as 50, and
                            // 255 gives 100; nothing caps the result, so a value above 255 yields
                            // more than 100.
                            return (long)((long)reader.Value / 255.0 * 100);
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Decodes one GRF sample into side, timestamp, estimation type and three components, or
        /// returns null when the sole id matches neither side constant.
        /// </summary>
        public static (bool isRight, long timestamp, int type, float x, float y, float z)? DecodeJsonGRFData(JsonTextReader reader)
        {
            long soleHandler = 0;
            long timestamp = 0;
            long grfType = 0;
            // Components start as NaN and only a JSON float token replaces them, so a missing
            // component, or one written as an integer such as 0, comes back as float NaN.
            double GRF_X = double.NaN, GRF_Y = double.NaN, GRF_Z = double.NaN;

            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Estimation_Type))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Integer))
                        {
                            grfType = (long)reader.Value;
                        }
                    }
                    else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Sole_Id))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Integer))
                        {
                            soleHandler = (long)reader.Value;
                        }
                    }
                    else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.Timestamp))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Integer))
                        {
                            timestamp = (long)reader.Value;
                        }
                    }
                    else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.GRF_X))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Float))
                        {
                            GRF_X = (double)reader.Value;
                        }
                    }
                    else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.GRF_Y))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Float))
                        {
                            GRF_Y = (double)reader.Value;
                        }
                    }
                    else if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Value.Equals(GarrovanConfig.GRF_Z))
                    {
                        reader.Read();
                        if (reader.TokenType.Equals(JsonToken.Float))
                        {
                            GRF_Z = (double)reader.Value;
                        }
                    }
                }
            }
            // isRight is false for Sole_Id_Left and true for Sole_Id_Right; the long type is
            // narrowed to int and each double to float.
            if (soleHandler == GarrovanConfig.Sole_Id_Left)
            {
                return (false, timestamp, (int)grfType, (float)GRF_X, (float)GRF_Y, (float)GRF_Z);
            }
            else if (soleHandler == GarrovanConfig.Sole_Id_Right)
            {
                return (true, timestamp, (int)grfType, (float)GRF_X, (float)GRF_Y, (float)GRF_Z);
            }

            return null;
        }
    }
}
