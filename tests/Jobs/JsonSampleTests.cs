/*
 * Runs each sample with a listener on Unity's log and checks the messages it produced, in order.
 */
using System;
using System.Collections.Generic;
using RenleRa.Json.Examples;
using UnityEngine;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // The RenleRa JSON samples: a JSON round trip and a BSON round trip, each reporting through Debug.Log.
    public class JsonSampleTests {
        /// <summary>
        /// Collects every message logged while the sample runs, whatever its log type, so warnings
        /// or errors would also show up in the count.
        /// </summary>
        static List<string> Logged(Action sample) {
            var logged = new List<string>();
            Action<string, LogType> listener = (message, type) => logged.Add(message);
            Debug.messageLogged += listener;
            try {
                sample();
            }
            finally {
                // Removed in finally so that a sample that throws leaves no listener behind to
                // catch later tests' messages.
                Debug.messageLogged -= listener;
            }
            return logged;
        }

        [Fact]
        public void JsonSampleLogsTheListCountAfterTheRoundTrip() {
            Assert.Equal(new[] { "4" }, Logged(new JNSimpleObjectSample().Sample));
        }

        [Fact]
        public void BsonSampleLogsTheBase64DocumentAndTheStringReadBack() {
            List<string> logged = Logged(new JNBsonSample().Sample);
            Assert.Equal(2, logged.Count);
            // BSON stores string values as UTF-8, so the sample's text can be found in the decoded
            // bytes.
            Assert.Contains("Simple Object", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(logged[0])));
            Assert.Equal("Simple Object", logged[1]);
        }
    }
}
