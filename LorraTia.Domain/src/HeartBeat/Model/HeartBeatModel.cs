/*
 * Holds the ordered status messages gathered by heartbeat checks.
 */
using System.Collections.Generic;

namespace LorraTia.Domain.HeartBeat.Model
{
    public class HeartBeatModel
    {
        public List<string> message;
	}
}
