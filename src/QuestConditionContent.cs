using System.Collections.Generic;

/// <summary>
/// The values of one of a stage's win or lose conditions, in pairs (x, y for a cell; a unit id and
/// an unused value for a unit), written in the quest data as a list of numbers.
/// </summary>
public class QuestConditionContent : List<int> {
}
