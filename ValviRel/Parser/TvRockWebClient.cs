/*
 * Adds and removes recording reservations by sending HTTP GET requests to addresses built on the
 * configured TvRockProgramsUrl, and returns each response body as a string.
 */
using System;
using System.Net;

namespace ValviRel.Parser
{
    public class TvRockWebClient
    {
        /// <summary>
        /// 録画予約を追加
        /// </summary>
        public string AddRecTask(string channelId, string programId)
        {
            // WebClient を作成します。
            using (WebClient wc = new WebClient())
            {
                // The add request carries r=1 with the channel id as c and the programme id as e,
                // both inserted into the query as given.
                string uri = Properties.Settings.Default.TvRockProgramsUrl + string.Format("now?r=1&c={0}&e={1}", channelId, programId);

                // DownloadString blocks until the reply arrives; a WebException from a failed
                // request reaches the caller.
                return wc.DownloadString(uri);
            }
        }

        /// <summary>
        /// 録画予約を削除
        /// </summary>
        public string RemoveRecTask(string recTaskId)
        {
            // WebClient を作成します。
            using (WebClient wc = new WebClient())
            {
                // The remove request carries r=2 with the reservation id as i.
                string uri = Properties.Settings.Default.TvRockProgramsUrl + string.Format("now?r=2&i={0}", recTaskId );

                return wc.DownloadString(uri);
            }
        }
    }
}
