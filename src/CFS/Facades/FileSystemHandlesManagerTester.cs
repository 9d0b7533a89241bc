/*
 * Debug viewer for a tree of handle-manager nodes. It copies the node tree into the TreeView and
 * appends log lines to the TextBox, both taken from the ICFSTester. SetRootNode must run before
 * the tree or reference methods, because they lock on and walk the root it supplies. The tree is
 * built on the calling thread under that shared lock. The finished copy then goes to the UI thread
 * through Invoke, so the lock is not held while the view updates.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using IBardCoreStructure.FunctionalSubsystems.CachedFileSystem;
using IBardCoreStructure;
using IBardCoreStructure.HighLevelLogic.GUI;
using System.Drawing;

namespace CFS.Facades
{
    public class FileSystemHandlesManagerTester
    {

        TreeView cacheContentView;
        TextBox messageBox;

        FileSystemHandlesManagerNode rootNode;
        Object rootNodeLock;

        int frameCounter = 0;

        /// <summary>
        /// False when the tester or its CacheView was null. DebugToTree and DebugToText then return
        /// at once, but GetReferenceAmountList does not check it.
        /// </summary>
        bool valid;

        public FileSystemHandlesManagerTester(ICFSTester tester)
        {
            if (tester == null || tester.CacheView == null)
            {
                valid = false;
                return;
            }

            this.messageBox = tester.MessageBox;
            this.cacheContentView = tester.CacheView;
            valid = true;
        }

        public void SetRootNode(FileSystemHandlesManagerNode rootNode, Object rootNodeLock)
        {
            this.rootNode = rootNode;
            this.rootNodeLock = rootNodeLock;
        }

        /// <summary>
        /// Calls to this method are dropped from any calling code compiled without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void DebugToTree()
        {
            if (!valid)
                return;

            TreeNode rootTreeNode = new TreeNode();

            lock (rootNodeLock)
            {
                BuildTreeNodes(cacheContentView, rootTreeNode, rootNode, 0);
            }
            

            // The view updates only while its parent is visible; otherwise the built copy is
            // discarded and frameCounter does not advance. Invoke waits for the UI thread, so the
            // caller blocks until the update is done.
            if (cacheContentView.Parent != null && cacheContentView.Parent.Visible)
                cacheContentView.Invoke(new Action(() => {

                    messageBox.Text += "new frame: " + frameCounter.ToString() + "\r\n";
                    // refreshing of the debug info
                    messageBox.Focus();
                    messageBox.SelectionStart = messageBox.Text.Length;
                    messageBox.ScrollToCaret();
                            
                    cacheContentView.Nodes.Clear();
                    // BuildTreeNodes adds exactly one child under the temporary root, so Nodes[0]
                    // is the whole copied tree.
                    cacheContentView.Nodes.Add(rootTreeNode.Nodes[0]);
                    cacheContentView.ExpandAll();

                    frameCounter++;

                }));
        }

        public void DebugToText(string debugText)
        {
            if (!valid)
                return;

            // Checks the tree view's parent, not the text box's, so a hidden tree view also
            // suppresses text output.
            if (cacheContentView.Parent != null && cacheContentView.Parent.Visible)
                messageBox.Invoke(new Action(() =>
                {

                    messageBox.Text += debugText + "\r\n";
                    messageBox.Focus();
                    messageBox.SelectionStart = messageBox.Text.Length;
                    messageBox.ScrollToCaret();

                }));
        }

        private void BuildTreeNodes(TreeView treeView, TreeNode treeNode, FileSystemHandlesManagerNode fsNode, uint currentInternalId)
        {
            TreeNode newTreeNode = new TreeNode(currentInternalId.ToString());

            if (currentInternalId == RemoteRootDirectory.RootId)
                newTreeNode.Text = "ROOT";

            treeNode.Nodes.Add(newTreeNode);

            // Nodes with a positive count turn red and show it in brackets: id 42 with count 3
            // becomes "42(3)", and the root becomes "ROOT(3)".
            if (fsNode.referenceAmount > 0)
            {
                newTreeNode.ForeColor = Color.Red;
                newTreeNode.Text = newTreeNode.Text + "(" + fsNode.referenceAmount.ToString() + ")";
            }
            

            foreach (ulong subNode in fsNode.subNodes.Keys)
            {
                BuildTreeNodes(treeView, newTreeNode, fsNode.subNodes[subNode], (uint)subNode);
            }
        }

        /// <summary>
        /// Walks down from the root, one child per id in the path, and records each visited node's
        /// referenceAmount; the root's own count is not included. For path ids [5, 9] the result is
        /// [count of child 5, count of its child 9].
        /// </summary>
        public int[] GetReferenceAmountList(InternalPath idPath)
        {
            lock (rootNodeLock)
            {
                FileSystemHandlesManagerNode fsHandlesNode = rootNode;

                int[] referenceAmounts = new int[idPath.IdPath.Count];

                int i = 0;

                foreach (ulong id in idPath.IdPath)
                {
                    fsHandlesNode = fsHandlesNode.subNodes[id];

                    referenceAmounts[i] = fsHandlesNode.referenceAmount;
                    i++;
                }

                return referenceAmounts;
            }
        }

        public void ReservationDebugInfo(InternalPath idPath, IFileSystemHandleReference refBase)
        {
            int[] amounts = GetReferenceAmountList(idPath);
            string amountsString = "[";

            for (int i = 0; i < amounts.Length; i++)
            {
                // Each amount is followed by a semicolon, so amounts 2 and 1 become "[2;1;]".
                amountsString = amountsString + amounts[i].ToString() + ";";
            }
            amountsString += "]";

            DebugToText(idPath.ToString() + " - " + amountsString + " handleReference added: " + refBase.InternalComponent.ToString() + " - " + refBase.WindowComponent.ToString());

        }

    }
}
