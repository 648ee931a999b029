/*
 * Shows two round trips of the same sample model. The first goes through a JSON string with
 * JsonConvert. The second goes through BSON bytes in memory, using a JsonSerializer over a
 * BsonWriter and a BsonReader. The BSON sample writes into a MemoryStream, takes its bytes, logs
 * them as Base64, then reads them back through a new stream.
 */
using RenleRa.Json.Examples;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RenleRa.Json.Examples
{
    #region Normal Serialization

    public class JNSimpleObjectSample
    {
        public void Sample()
        {
            JNSimpleObjectModel fooSimple = new JNSimpleObjectModel
            {
                IntValue = 5,
                FloatValue = 4.98f,
                StringValue = "Simple Object",
                IntList = new List<int>
                {
                    4,7,25,34
                },
                ObjectType = JNObjectType.BaseClass
            };

            //Serializes our object to a json string
            string jsonObj = JsonConvert.SerializeObject(fooSimple);

            // Builds a new model from the string, with IntList as a new list holding 4, 7, 25 and
            // 34.
            JNSimpleObjectModel newObj = JsonConvert.DeserializeObject<JNSimpleObjectModel>(jsonObj);

            //This just shows that newObj was properly deserialized
            Debug.Log(newObj.IntList.Count);
        }
    }
    #endregion

    #region Bson Serialization

    public class JNBsonSample
    {
        public void Sample()
        {
            JNSimpleObjectModel fooSimple = new JNSimpleObjectModel
            {
                IntValue = 5,
                FloatValue = 4.98f,
                StringValue = "Simple Object",
                IntList = new List<int>
                {
                    4,7,25,34
                },
                ObjectType = JNObjectType.BaseClass
            };
            // Starts empty so that d is definitely assigned outside the first using block, where
            // the second stream reads it.
            byte[] d = new byte[0];
            using (MemoryStream ms = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, fooSimple);
                }

                // Runs after the writer's using block has ended, so the document is finished;
                // ToArray still returns the bytes even if disposing the writer closed the stream.
                d = ms.ToArray();

                //Get Base64 values of our Bson for network communication
                string outputBase64 = Convert.ToBase64String(d);
                Debug.Log(outputBase64);
            }

            JNSimpleObjectModel jsonObj;
            using (MemoryStream ms = new MemoryStream(d))
            {
                using (BsonReader reader = new BsonReader(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    jsonObj = serializer.Deserialize<JNSimpleObjectModel>(reader);
                }
            }

            // Deserialize can return null, so the result is checked before use.
            if(jsonObj!= null)
                Debug.Log(jsonObj.StringValue);
        }
    }
    #endregion
}
