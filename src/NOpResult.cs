/*
 * Plain data holders: an operation outcome that always carries a state and, in its generic form, a
 * typed value, plus account, tracker settings, tracker info and balance records. Their
 * constructors create the collection properties up front, so new instances start with empty lists
 * and dictionaries instead of null.
 */
using System;
using System.Collections.Generic;

namespace MagnuM {
    /// <summary>
    /// The state is assigned only in the constructor, and the private setter leaves callers no way
    /// to change it afterwards.
    /// </summary>
    public class NOpResult {
        public NOpResult(ENOpResultState state) {
            State = state;
        }

        public ENOpResultState State { get; private set; }
    }

    /// <summary>
    /// Adds a typed Result beside State, so it can be passed wherever the non-generic result is
    /// expected.
    /// </summary>
    public class NOpResult<TResult> : NOpResult {
        public NOpResult(ENOpResultState state, TResult result) : base(state) {
            Result = result;
        }

        public TResult Result { get; private set; }
    }

    public class Account {
        /// <summary>
        /// Both lists start empty so callers can add to them at once, though the public setters
        /// still allow replacing them with null.
        /// </summary>
        public Account() {
            Skeys = new List<string>();
            Groups = new List<string>();
        }

        public string Id { get; set; }
        public string Username { get; set; }
        public string Title { get; set; }
        public List<string> Skeys { get; set; }
        public List<string> Groups { get; set; }
        public int Date { get; set; }

        public string Email { get; set; }
    }

    public class TrackerSettings {
        #region Initialisation

        /// <summary>
        /// Data and Queue start as empty dictionaries, while Id stays null until it is set.
        /// </summary>
        public TrackerSettings() {
            Data = new Dictionary<string, DataTrackerParams>();
            Queue = new Dictionary<string, string>();
        }

        #endregion

        #region  Properties


        public Dictionary<string, DataTrackerParams> Data { get; set; }

        public Dictionary<string, string> Queue { get; set; }

        public string Id { get; set; }

        #endregion
    }

    public class DataTrackerParams {
        public DataTrackerParams() {
        }

        public string Type { get; set; }
        public string Value { get; set; }
        public string Default { get; set; }
    }

    public class TrackerInfo {
        /// <summary>
        /// Dynamic, Tags and Groups start empty, but Balance stays null until it is assigned, so
        /// readers must check it before use.
        /// </summary>
        public TrackerInfo() {
            Dynamic = new Dictionary<string, string>();
            Tags = new List<string>();
            Groups = new List<string>();
        }

        public Dictionary<string, string> Dynamic { get; set; }
        public string Title { get; set; }
        public List<string> Tags { get; set; }
        public string Swid { get; set; }
        public bool Public { get; set; }
        public long Premium { get; set; }
        public string Phone { get; set; }
        public bool Lock { get; set; }
        public string Imei { get; set; }
        public string Icon { get; set; }
        public string Hwid { get; set; }
        public List<string> Groups { get; set; }
        public long Date { get; set; }
        public string Id { get; set; }
        public BalanceInfo Balance { get; set; }
    }

    public class BalanceInfo {
        public BalanceInfo() {
        }

        public long Dt { get; set; }
        public double Value { get; set; }
    }
}
