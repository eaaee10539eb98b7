/// <summary>
/// A node of a DecisionTree: its test, its action, its two children and a note for debugging.
/// </summary>
public class DecisionTreeNode {
	public EvaluationDelegate criterion;
	public ActionDelegate action;
	public string debugComment;
	public DecisionTreeNode trueNode;
	public DecisionTreeNode falseNode;

	public void SetNode(DecisionTreeNode node, bool branch) {
		if (branch) {
			trueNode = node;
		}
		else {
			falseNode = node;
		}
	}
}
