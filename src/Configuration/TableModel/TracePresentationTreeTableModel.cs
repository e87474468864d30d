/*
 * Maintains a tree-table of diagrams for a trace configuration. Each root is a DiagramNode given a
 * Y-axis node and a ShownVariablesNode, and the shown-variables node holds VariableNodes.
 * CreateDiagramNode builds a diagram node with those two parts; AddDiagram and AddVariableNode
 * attach the results to the model, and the Select methods find a node and select it in the view
 * with multi-select switched off meanwhile. Removing a variable collects its matches in one
 * recursive pass and deletes them afterwards. AssureDiagramConfiguration rebinds DiagramNodes by
 * name after the record's working copy rearranges its diagrams.
 */
namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    public sealed class TracePresentationTreeTableModel : VariableNodeContainintTreeTableModel
    {
        internal TracePresentationTreeTableModel() : base()
        {
            // A single column titled for diagrams, using the same renderer and editor type as the
            // record-set model.
            this.UnderlyingModel.AddColumn(Strings.Diagrams_Title, System.Windows.Forms.HorizontalAlignment.Left, TraceTreeTableViewRenderer.Renderer, new TraceNodeTreeTableViewEditor(), true);
        }

        // helper method to determine whether a given diagram contains a given variable
        private bool ContainsVariable(PELTELOR.ElreVia.TraceObject.ITraceDiagram diagram, System.Guid gdVariable)
        {
            // A null diagram counts as containing nothing; otherwise each diagram variable's
            // RelatedVariableIdentification is compared with the guid, not an object reference.
            if (null != diagram)
            {
                foreach (PELTELOR.ElreVia.TraceObject.ITraceDiagramVariable variable in diagram.Variables)
                {
                    if (gdVariable == variable.RelatedVariableIdentification)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Helper method to select a DiagramNode in the TreeTableView.
        // The passed in variable is searched for in the diagrams' variable lists.
        internal DiagramNode SelectDiagram(System.Guid gdVariable)
        {
            DiagramNode nodeSelect = null;

            bool bMultiSelect = this._treeTableView.MultiSelect;
            this._treeTableView.MultiSelect = false;
            try
            {
                int nCount = this.Sentinel.ChildCount;
                int i = 0;
                bool bFound = false;
                // The loop stops at the first diagram that contains the variable, so only that one
                // is selected even if later diagrams also contain it.
                while (i < nCount && !bFound)
                {
                    DiagramNode diagramNode = this.Sentinel.GetChild(i) as DiagramNode;
                    if (null != diagramNode)
                    {
                        // for each diagram search the gdVariable in the variables list
                        bFound = ContainsVariable(diagramNode.Diagram, gdVariable);
                        if (bFound)
                        {
                            // found it
                            // if this method is called through ConfigWindow.WindowActivate() then there are cases where
                            // the ctrlTreeTableView has no parent anymore, resulting in an exception. Therefore we wrap
                            // the call with an InvokeInPrimaryThread, which ensures that the window exists.
                            ElreVia.Controls.Controls.TreeTableViewNode viewNode = this._treeTableView.GetViewNode(diagramNode);
                            viewNode.Selected = true;
                            // Scrolling is handed to EnsureVisible through a delegate with the
                            // view node as its only argument, while the selection itself is set
                            // directly above.
                            APEnvironment.Engine.InvokeInPrimaryThread(new EnsureVisibleDelegate(this.EnsureVisible), new object[] { viewNode }, true);

                            nodeSelect = diagramNode;
                        }
                    }

                    if (!bFound)
                    {
                        i++;
                    }
                }
            }
            finally
            {
                this._treeTableView.MultiSelect = bMultiSelect;
            }
            // Null when no root diagram contains the variable or when the model is empty.
            return nodeSelect;
        }

        // Helper method to select a DiagramNode in the TreeTableView (e.g. before delete).
        internal void SelectDiagram(DiagramNode diagramNodeSelect)
        {
            bool bMultiSelect = this._treeTableView.MultiSelect;
            this._treeTableView.MultiSelect = false;
            try
            {
                int nCount = this.Sentinel.ChildCount;
                int i = 0;
                bool bFound = false;
                while (i < nCount && !bFound)
                {
                    DiagramNode diagramNode = this.Sentinel.GetChild(i) as DiagramNode;
                    if (null != diagramNode)
                    {
                        // A null argument matches the first DiagramNode root, so passing null
                        // selects the top diagram; otherwise the match is by reference.
                        bFound = (null == diagramNodeSelect || diagramNode == diagramNodeSelect);
                        if (bFound)
                        {
                            ElreVia.Controls.Controls.TreeTableViewNode viewNode = this._treeTableView.GetViewNode(diagramNode);
                            viewNode.Selected = true;
                            APEnvironment.Engine.InvokeInPrimaryThread(new EnsureVisibleDelegate(this.EnsureVisible), new object[] { viewNode }, true);
                        }
                    }

                    if (!bFound)
                    {
                        i++;
                    }
                }
            }
            finally
            {
                this._treeTableView.MultiSelect = bMultiSelect;
            }
        }

        // Helper method to select a diagram YAxisNode in the TreeTableView.
        internal AxisNode SelectDiagramYAxisNode(int iSelectedDiagramIndex)
        {
            AxisNode nodeSelect = null; 
            bool bMultiSelect = this._treeTableView.MultiSelect;
            this._treeTableView.MultiSelect = false;
            // The diagram index is shifted by one to get a sentinel child index, and the range
            // check then bounds it. Example: -1 becomes 0 and is accepted, while ChildCount-1
            // becomes ChildCount and is rejected, returning null.
            int i = iSelectedDiagramIndex + 1;
            try
            {
                if (0 <= i && i < this.Sentinel.ChildCount)
                {
                    DiagramNode diagramNode = this.Sentinel.GetChild(i) as DiagramNode;
                    if (null != diagramNode)
                    {
                        // The Y axis is looked up only at child 0; if that child is not an
                        // AxisNode, nothing is selected and null is returned.
                        AxisNode axisNode = diagramNode.GetChild(0) as AxisNode;
                        if (null != axisNode)
                        {
                            ElreVia.Controls.Controls.TreeTableViewNode viewNode = this._treeTableView.GetViewNode(axisNode);
                            viewNode.Selected = true;
                            APEnvironment.Engine.InvokeInPrimaryThread(new EnsureVisibleDelegate(this.EnsureVisible), new object[] { viewNode }, true);
                            nodeSelect = axisNode;
                        }
                    }
                }
            }
            finally
            {
                this._treeTableView.MultiSelect = bMultiSelect;
            }
            return nodeSelect;
        }

        // Helper method to add diagram configuration if not existing yet
        // and set proper diagram references at diagram nodes.
        internal void AssureDiagramConfiguration(PELTELOR.ElreVia.TraceObject.ITraceRecord6 traceRecordWorkingCopy)
        {
            // Overload for callers with no diagram to track; the diagram the other overload
            // returns is discarded here.
            AssureDiagramConfiguration(null, traceRecordWorkingCopy);
        }

        // Helper method to add diagram configuration if not existing yet
        // and set proper diagram references at diagram nodes.
        // Adapts parameter diagram if anythings changes.
        internal PELTELOR.ElreVia.TraceObject.ITraceDiagram AssureDiagramConfiguration(PELTELOR.ElreVia.TraceObject.ITraceDiagram diagram, PELTELOR.ElreVia.TraceObject.ITraceRecord6 traceRecordWorkingCopy)
        {
            PELTELOR.ElreVia.TraceObject.ITraceDiagram newDiagram = diagram;
            // The working copy reports whether it changed anything; on false the tree is left
            // untouched and the passed diagram is returned as is.
            bool bAssureDiagramConfigurationHappened = traceRecordWorkingCopy.AssureDiagramConfiguration();

            if (bAssureDiagramConfigurationHappened)
            {
                System.Collections.Generic.Dictionary<string, PELTELOR.ElreVia.TraceObject.ITraceDiagram> diagramDictionary = new System.Collections.Generic.Dictionary<string, PELTELOR.ElreVia.TraceObject.ITraceDiagram>();
                foreach (PELTELOR.ElreVia.TraceObject.ITraceDiagram diagramFromList in traceRecordWorkingCopy.Diagrams)
                {
                    // Dictionary.Add throws on a duplicate key, so this step requires diagram
                    // names in the working copy to be unique.
                    diagramDictionary.Add(diagramFromList.Name, diagramFromList);
                }
                // Update changed diagram references (Diagram pages, may have been swaped in AssureDiagramConfiguration)
                int nCount = this.UnderlyingModel.Sentinel.ChildCount;
                for (int i = 0; i < nCount; i++)
                {
                    DiagramNode diagramNode = this.UnderlyingModel.Sentinel.GetChild(i) as DiagramNode;
                    if (null != diagramNode)
                    {
                        PELTELOR.ElreVia.TraceObject.ITraceDiagram nodeDiagram = diagramNode.Diagram;
                        PELTELOR.ElreVia.TraceObject.ITraceDiagram newDiagramFromList = null;
                        // A node whose diagram name no longer appears in the working copy keeps
                        // its old diagram reference.
                        if (diagramDictionary.TryGetValue(nodeDiagram.Name, out newDiagramFromList))
                        {
                            diagramNode.Diagram = newDiagramFromList;
                            // The name compared is the node's diagram before rebinding, so the
                            // caller's diagram is exchanged for the working copy's diagram of the
                            // same name. Example: pass a diagram named D while a node bound to D
                            // is rebound, and the new D object is returned. With a null diagram
                            // the result stays null.
                            bool equals = diagram != null && (diagram.Name == nodeDiagram.Name);
                            if (equals)
                            {
                                newDiagram = newDiagramFromList;
                            }

                        }
                    }
                }
            }

            return newDiagram;
        }

        // Helper method to create a DiagramNode and its base entries.
        internal void CreateDiagramNode(PELTELOR.ElreVia.TraceObject.ITraceDiagram traceDiagram, out DiagramNode diagramNode, out ShownVariablesNode shownVariablesNode)
        {
            // Nothing is added to the model here; both new nodes go back through out parameters,
            // and AddDiagram and AddVariableNode then add diagramNode as a root themselves.
            diagramNode = new DiagramNode(traceDiagram, this);

            // add VariableAxisConfiguration
            ITraceNode axisNode = new AxisNode(this, EKindOfNode.YAxis, diagramNode);
            diagramNode.YAxisNode = axisNode;

            // add empty ShownVariables list
            shownVariablesNode = new ShownVariablesNode(this, diagramNode);
            diagramNode.ShownVariablesNode = shownVariablesNode;
        }

        internal void RaiseChanged(DiagramNode diagramNode)
        {
            // The event identifies the diagram by its index among the sentinel's children, so
            // diagramNode is expected to be a root of this model.
            this.RaiseChanged(new ElreVia.Controls.Controls.TreeTableModelEventArgs(this.UnderlyingModel.Sentinel, this.UnderlyingModel.Sentinel.GetIndex(diagramNode), diagramNode));
        }

        // Helper method to append a diagram -> calling GenericObject.StructureChanged
        internal DiagramNode AddDiagram(PELTELOR.ElreVia.TraceObject.ITraceDiagram traceDiagram)
        {
            DiagramNode diagramNode = null;
            ShownVariablesNode shownVariablesNode = null;
            this.CreateDiagramNode(traceDiagram, out diagramNode, out shownVariablesNode);

            // The structure-changed event names the new shown-variables child and its index inside
            // the diagram, not the new root itself.
            this.UnderlyingModel.AddRootNode(diagramNode);
            this.RaiseStructureChanged(new ElreVia.Controls.Controls.TreeTableModelEventArgs(diagramNode, diagramNode.GetIndex(shownVariablesNode), shownVariablesNode));
            return diagramNode;
        }

        // Helper method to add a variable to a diagram -> calling GenericObject.StructureChanged
        internal void AddVariable(PELTELOR.ElreVia.TraceObject.ITraceVariable traceVariable, PELTELOR.ElreVia.TraceObject.ITraceDiagram traceDiagram)
        {
            DiagramNode diagramNode = this.FindDiagramNode(traceDiagram);

            if (null != diagramNode)
            {
                // This code assumes an axis node followed by the shown variables node.
                if (2 == diagramNode.ChildCount)
                {
                    // The list is read from child 1 of the diagram node; an unknown diagram or any
                    // other child count makes the call a no-op, with no event raised.
                    ShownVariablesNode listNode = diagramNode.GetChild(1) as ShownVariablesNode;
                    if (null != listNode)
                    {
                        VariableNode variableNode = new VariableNode(traceVariable, listNode, this);
                        listNode.AddChild(variableNode);
                        this.RaiseStructureChanged(new ElreVia.Controls.Controls.TreeTableModelEventArgs(listNode, listNode.GetIndex(variableNode), variableNode));
                    }
                }
            }
        }

        internal DiagramNode AddVariableNode(PELTELOR.ElreVia.TraceObject.ITraceVariable traceVariable, PELTELOR.ElreVia.TraceObject.ITraceRecord6 traceRecord6, PELTELOR.ElreVia.TraceObject.ITraceDiagram diagram)
        {
            DiagramNode diagramNode = null;
            if (null != traceRecord6)
            {
                // Where the variable goes depends on the record's compatibility option, and the
                // diagram node that received it is returned.
                switch (traceRecord6.Diagrams.CompatibilityOption)
                {
                    case PELTELOR.ElreVia.TraceObject.DiagramCompatibilityOption.eAddToAllDiagrams:
                        // Every diagram gets its own new VariableNode for the same variable, and
                        // diagramNode ends up as the last diagram that had a shown-variables
                        // child. Example: with three diagrams the variable appears three times and
                        // the third diagram is returned.
                        if (this.UnderlyingModel.Sentinel.HasChildren)
                        {
                            int nCount = this.UnderlyingModel.Sentinel.ChildCount;
                            for (int i = 0; i < nCount; i++)
                            {
                                DiagramNode node = this.UnderlyingModel.Sentinel.GetChild(i) as DiagramNode;
                                if (node != null)
                                {
                                    int nSubCount = node.ChildCount;
                                    for (int j = 0; j < nSubCount; j++)
                                    {
                                        ShownVariablesNode node2 = node.GetChild(j) as ShownVariablesNode;
                                        if (node2 != null)
                                        {
                                            diagramNode = node;
                                            node2.AddChild(new VariableNode(traceVariable, node2, this));
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case PELTELOR.ElreVia.TraceObject.DiagramCompatibilityOption.eAddEachToNewDiagram:
                        // A diagram in the collection that already references the variable's guid
                        // is reused; otherwise the collection creates a new one. Either way a new
                        // DiagramNode root is added, so each call adds one root.
                        PELTELOR.ElreVia.TraceObject.ITraceDiagram diagram2 = this.FindDiagramForVariable(traceRecord6.Diagrams, traceVariable);
                        if (null == diagram2)
                        {
                            diagram2 = traceRecord6.Diagrams.CreateDiagram();
                        }
                        diagramNode= null;
                        ShownVariablesNode node3;
                        this.CreateDiagramNode(diagram2, out diagramNode, out node3);
                        this.UnderlyingModel.AddRootNode(diagramNode);
                        node3.AddChild(new VariableNode(traceVariable, node3, this));
                        break;

                    case PELTELOR.ElreVia.TraceObject.DiagramCompatibilityOption.eMixAllAfterNotify:
                        // try to find the diagram
                            if (this.UnderlyingModel.Sentinel.HasChildren)
                        {
                            int count = this.UnderlyingModel.Sentinel.ChildCount;
                            DiagramNode node4 = null;
                            for (int j = 0; j < count; j++)
                            {
                                node4 = this.UnderlyingModel.Sentinel.GetChild(j) as DiagramNode;
                                // Picks the first root DiagramNode whose diagram name equals the
                                // given diagram's name, or the first DiagramNode of all when
                                // diagram is null.
                                if (node4 != null  && (diagram == null || diagram.Name.Equals(node4.Diagram.Name)))
                                {
                                    break;
                                }
                            }
                            if (node4 != null)
                            {
                                diagramNode = node4;
                                count = node4.ChildCount;
                                for (int j = 0; j < count; j++)
                                {
                                    ShownVariablesNode node2 = node4.GetChild(j) as ShownVariablesNode;
                                    if (node2 != null)
                                    {
                                        node2.AddChild(new VariableNode(traceVariable, node2, this));
                                    }
                                }
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
            // Null when traceRecord6 is null, when the option is not one of the handled cases, or
            // when no diagram received the variable.
            return diagramNode;
        }

        // Helper method to remove a diagram -> calling GenericObject.StructureChanged
        internal void RemoveNode(DiagramNode diagramNode)
        {
            this.UnderlyingModel.RemoveRootNode(diagramNode);
        }

        internal void RemoveNode(VariableNode variableNode)
        {
            // The owning list is found by searching every diagram subtree; if no list holds the
            // node, nothing is removed.
            ShownVariablesNode shownVariablesNode = this.FindShownVariablesNode(variableNode);
            if (null != shownVariablesNode)
            {
                shownVariablesNode.RemoveChild(variableNode);
            }
        }

        //helper to delete all nodes related to the given variable
        internal void RemoveNodes(PELTELOR.ElreVia.TraceObject.ITraceVariable traceVariable, PELTELOR.ElreVia.TraceObject.ITraceRecord6 traceRecord6)
        {
            // iterate over all diagrams and look through all whether a variable node can be found with the given trace variable
            if ((this.UnderlyingModel.Sentinel.HasChildren) &&
                (null != traceRecord6))
            {

                // Matches are gathered first and removed after the walk, so the child counts and
                // indices the recursion reads do not shift underneath it.
                var lstNodesToDelete = new System.Collections.Generic.List<NodeToDelete>();
                var lstAffectedDiagrams = new System.Collections.Generic.List<DiagramNode>();

                // the root node of the model is always a DiagramNode collection [0..SentinelChildren)
                int childCount = this.UnderlyingModel.Sentinel.ChildCount;
                for (int i = 0; i < childCount; i++)
                {
                    ElreVia.Controls.Controls.ITreeTableNode node = this.UnderlyingModel.Sentinel.GetChild(i);
                    DiagramNode diagramNode = node as DiagramNode;
                    // A root that is not a DiagramNode is still walked, and any match found under
                    // it records a null diagram.
                    this.RemoveNodes(node, diagramNode, traceVariable, lstNodesToDelete, lstAffectedDiagrams);
                }

                foreach (var entry in lstNodesToDelete)
                {
                    entry.ParentNode.RemoveChild(entry.VariableNodeToDelete);
                }

                // Only under eAddEachToNewDiagram are the diagrams that held the variable also
                // removed, in line with the per-variable diagrams AddVariableNode creates in that
                // mode.
                if (PELTELOR.ElreVia.TraceObject.DiagramCompatibilityOption.eAddEachToNewDiagram ==
                    traceRecord6.Diagrams.CompatibilityOption)
                {
                    foreach (DiagramNode itDiagram in lstAffectedDiagrams)
                    {
                        this.UnderlyingModel.RemoveRootNode(itDiagram);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a variable node with the list that holds it, so the removal can be carried out
        /// after the tree walk.
        /// </summary>
        private class NodeToDelete
        {
            private readonly VariableNode _nodeToDelete;
            private readonly ShownVariablesNode _parentNode;

            internal NodeToDelete(VariableNode nodeToDelete, ShownVariablesNode parentNode)
            {
                _parentNode = parentNode;
                _nodeToDelete = nodeToDelete;
            }

            internal VariableNode VariableNodeToDelete { get { return _nodeToDelete; } }
            internal ShownVariablesNode ParentNode { get { return _parentNode; } }
        }

        //helper method to recursively search for nodes to remove variable for.
        //Note: The nodes is not deleted here but are returned to caller in that list.
        private void RemoveNodes(ElreVia.Controls.Controls.ITreeTableNode treeTableNode, DiagramNode diagramNode, PELTELOR.ElreVia.TraceObject.ITraceVariable traceVariable, System.Collections.Generic.List<NodeToDelete> lstNodesToDelete, System.Collections.Generic.List<DiagramNode> lstAffectedDiagrams)
        {
            VariableNode variableNode = treeTableNode as VariableNode;
            if (variableNode != null)
            {
                // we found a variable node, check if it is the right one
                // if so we can safely schedule it for delete
                if (traceVariable == variableNode.Variable)
                {
                    // Only variables under a ShownVariablesNode are scheduled; a variable node
                    // anywhere else is skipped.
                    ShownVariablesNode shownVariablesNode = variableNode.Parent as ShownVariablesNode;
                    if (shownVariablesNode != null)
                    {
                        lstNodesToDelete.Add(new NodeToDelete(variableNode, shownVariablesNode));
                        lstAffectedDiagrams.Add(diagramNode);
                    }
                }
            }

            // Recursion continues below every node, including matched ones; a VariableNode reports
            // no children, so the walk ends there.
            if (treeTableNode.HasChildren)
            {
                int count = treeTableNode.ChildCount;
                for (int i = 0; i < count; i++)
                {
                    ElreVia.Controls.Controls.ITreeTableNode node = treeTableNode.GetChild(i);
                    this.RemoveNodes(node, diagramNode, traceVariable, lstNodesToDelete, lstAffectedDiagrams);
                }
            }
        }

        /// <summary>
        /// Signature used to pass EnsureVisible through InvokeInPrimaryThread.
        /// </summary>
        private delegate void EnsureVisibleDelegate(ElreVia.Controls.Controls.TreeTableViewNode viewNode);

        private PELTELOR.ElreVia.TraceObject.ITraceDiagram FindDiagramForVariable(PELTELOR.ElreVia.TraceObject.ITraceDiagramCollection diagrams, PELTELOR.ElreVia.TraceObject.ITraceVariable traceVar)
        {
            // check entry conditions
            System.Diagnostics.Debug.Assert(null != diagrams, "diagrams != null");
            System.Diagnostics.Debug.Assert(null != traceVar, "traceVar != null");

            // search for all variables
            for (int idx = 0; idx < diagrams.Count; idx++)
            {
                // Diagrams are scanned in collection order, and the first whose variables
                // reference traceVar's guid is returned; null when none does.
                PELTELOR.ElreVia.TraceObject.ITraceDiagram diagram = diagrams[idx];
                // iterate over all variables in the current diagram
                foreach (PELTELOR.ElreVia.TraceObject.ITraceDiagramVariable variable in diagram.Variables)
                {
                    if ( variable.RelatedVariableIdentification == traceVar.guid)
                    {
                        return diagram;
                    }
                }
            }
            return null;
        }

        private DiagramNode FindDiagramNode(PELTELOR.ElreVia.TraceObject.ITraceDiagram traceDiagram)
        {
            DiagramNode nodeFound = null;
            int count = this.UnderlyingModel.Sentinel.ChildCount;
            int i = 0;
            bool bFound = false;
            while (i < count && !bFound)
            {
                DiagramNode diagramNode = this.UnderlyingModel.Sentinel.GetChild(i) as DiagramNode;
                if (null != diagramNode)
                {
                    // The match is by reference, so after AssureDiagramConfiguration rebinds
                    // nodes, only the new diagram objects are found.
                    bFound = (diagramNode.Diagram == traceDiagram);
                    if (bFound)
                    {
                        nodeFound = diagramNode;
                    }
                }

                if (!bFound)
                {
                    i++;
                }
            }

            return nodeFound;
        }

        //Helper method to get the ShownVariablesNode of a variable node
        private ShownVariablesNode FindShownVariablesNode(ITraceNode traceNode, VariableNode variableNode)
        {
            // Depth-first search: a ShownVariablesNode that directly holds variableNode is the
            // answer. Otherwise each child is searched in order, and the first non-null result
            // ends the loop.
            ShownVariablesNode node = traceNode as ShownVariablesNode;

            if (null != node && node.HasChild(variableNode))
            {
                return node;
            }
            else
            {
                node = null;
                int count = traceNode.ChildCount;  //the child list
                int j = 0;
                bool isFound = false;
                while (j < count && !isFound)
                {
                    ITraceNode childNode = traceNode.GetChild(j) as ITraceNode;
                    if (null != traceNode)
                    {
                        node = this.FindShownVariablesNode(childNode, variableNode);
                        isFound = (null != node);
                    }

                    if (!isFound)
                    {
                        j++;
                    }
                }
            }

            return node;
        }

        //Helper method to get the ShownVariablesNode of a rel. diagrams of the variable node
        private ShownVariablesNode FindShownVariablesNode(VariableNode variableNode)
        {
            ShownVariablesNode node = null;
            int count = this.UnderlyingModel.Sentinel.ChildCount;
            int i = 0;
            bool bFound = false;
            while (i < count && !bFound)
            {
                // Each root is searched in turn, and the result is the first list found holding
                // the node, or null.
                ITraceNode diagramNode = this.UnderlyingModel.Sentinel.GetChild(i) as ITraceNode;
                if (null != diagramNode)
                {
                    node = this.FindShownVariablesNode(diagramNode, variableNode);
                    bFound = (null != node);
                }

                if (!bFound)
                {
                    i++;
                }
            }

            return node;
        }

        private void EnsureVisible(ElreVia.Controls.Controls.TreeTableViewNode viewNode)
        {
            // Called from the Select methods by way of InvokeInPrimaryThread.
            viewNode.EnsureVisible(0);
        }
    }
}
