/*
 * Drives the voting menu through Player, Screen and UntilShown from GameTest: log in, save a
 * question with three filled options, vote twice, read the total from Firebase, then reopen the
 * editor to check the saved text reloads.
 */
using System;
using Firebase;
using Firebase.Database;
using UnityEngine;
using Xunit;

public class VotingTests : GameTest
{
    [Fact]
    public void VoteIsSavedCastAndLoadedForEditing()
    {
        // The TickCount suffix makes each run's question differ, so a question left from an
        // earlier run cannot satisfy UntilShown.
        string question = "En iyi sınıf? " + Environment.TickCount;
        Login();
        Player.Click("OpenVoteMenu");
        UntilShown("#vote-display-panel");
        Assert.DoesNotContain("#vote-edit-panel", Screen);

        Player.Click("open-edit-button");
        Player.Type("question-input", question);
        Player.Type("option-input-1", "Savaşçı");
        Player.Type("option-input-2", "Büyücü");
        Player.Type("option-input-3", "Okçu");
        Player.Type("option-input-4", "");
        Player.Click("save-button");
        UntilShown($"Label #question-display-text \"{question}\"");
        UntilShown("Label #value-text-3 \"0\"");
        // The newline and indent require the count label to come right after the option label.
        Assert.Contains("Label #option-text-2 \"Büyücü\"\n    Label #value-text-2 \"0\"", Screen);
        Assert.DoesNotContain("#option-text-4", Screen);

        Player.Click("option-text-2");
        UntilShown("Label #value-text-2 \"1\"");
        Player.Click("option-text-2");
        UntilShown("Label #value-text-2 \"2\"");
        // The path is fixed at q1, and Firebase returns whole numbers as long, hence 2L.
        var totalVotes = FirebaseDatabase.GetInstance(FirebaseApp.DefaultInstance).RootReference.Child("voting/votingHistory/questions/q1/totalVotes");
        Assert.Equal(2L, totalVotes.GetValueAsync().Result.Value);

        Player.Click("Close");
        Player.Click("OpenVoteMenu");
        UntilShown("Label #value-text-2 \"2\"");
        Player.Click("open-edit-button");
        UntilShown($"TextField #question-input \"{question}\"");
        Assert.Contains("TextField #option-input-3 \"Okçu\"", Screen);
    }
}
