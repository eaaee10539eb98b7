/// <summary>
/// Whether a unit meets a decision node's test.
/// </summary>
public delegate bool EvaluationDelegate(Unit ego);

/// <summary>
/// What a decision node does for a unit: it writes its choice into AI.currentNote.
/// </summary>
public delegate void ActionDelegate(Unit ego);

/// <summary>
/// A tree of decisions for a unit: from the root, each node runs its action (if any), then tests
/// its criterion and goes on to its true or its false child, until a node has none.
/// </summary>
public class DecisionTree {
	private DecisionTreeNode root;

	/// <summary>
	/// A null parent makes node the root; else node becomes the parent's child on that branch.
	/// </summary>
	public void AttachNode(DecisionTreeNode node, DecisionTreeNode parent, bool branch) {
		if (parent == null) {
			root = node;
		}
		else {
			parent.SetNode(node, branch);
		}
	}

	public void Evaluate(Unit ego) {
		for (DecisionTreeNode node = root; node != null; ) {
			if (node.action != null) {
				node.action(ego);
			}
			node = node.criterion(ego) ? node.trueNode : node.falseNode;
		}
	}
}
