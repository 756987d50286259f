// Stand-in for the PriroTia app's message types (ConnectorLib.JSON), as JSON objects on the wire.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ConnectorLib.JSON
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EffectStatus
    {
        Success,
        Retry,
        Unavailable,
        Failure,
        Finished
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GameState
    {
        Ready,
        Menu,
        Loading,
        Paused,
        BadPlayerState,
        NotFocused,
        Error
    }

    /// <summary>A viewer's purchase: the effect's id (code), the viewer, and an optional duration in milliseconds.</summary>
    public class EffectRequest
    {
        public uint id;
        public string code;
        public string viewer;
        public long? duration;
    }

    public class EffectResponse
    {
        public uint id;
        public EffectStatus status;
        public string message;

        public EffectResponse(uint id, EffectStatus status, string message = null)
        {
            this.id = id;
            this.status = status;
            this.message = message;
        }

        public static EffectResponse Retry(uint id, string message) => new EffectResponse(id, EffectStatus.Retry, message);
        public static EffectResponse Unavailable(uint id, string message) => new EffectResponse(id, EffectStatus.Unavailable, message);
        public static EffectResponse Failure(uint id, string message) => new EffectResponse(id, EffectStatus.Failure, message);
        public static EffectResponse Finished(uint id) => new EffectResponse(id, EffectStatus.Finished);
    }

    public class GameUpdate
    {
        public GameState state;
        public string message;

        public GameUpdate(GameState state, string message = null)
        {
            this.state = state;
            this.message = message;
        }
    }
}
