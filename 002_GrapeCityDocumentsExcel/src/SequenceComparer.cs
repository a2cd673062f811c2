/*
 * Holds null-aware sequence equality helpers and a dependency graph whose nodes share a NodeGroup
 * that batches activation. Nodes join a group through NodeGroup.Add or by becoming a source in
 * DependsOn. Activate only flags a node and marks its group pending; the next Deactivate on a node
 * of that group calls Flush, which pushes active state from members down through their sources.
 * Deactivate then tears down dependents first, runs the node's callback and clears its flag. A
 * node needs a group before Activate, Deactivate or DependsOn is called on it.
 */
namespace GrapeCity.Documents.Excel {
    using System;
    using System.Linq;
    using System.Collections.Generic;
    internal static class SequenceComparer {
        /// <summary>
        /// All three overloads follow the same rules: the same reference, including two nulls, is
        /// equal; exactly one null is not; otherwise Enumerable.SequenceEqual compares counts and
        /// then elements in order with the default equality comparer, so [1,2] and [2,1] differ.
        /// </summary>
        public static bool AreEqualReadOnly<T>(IReadOnlyList<T> first, IReadOnlyList<T> second) {
            if ( Object.ReferenceEquals( first, second) ) {
                return true;
            }

            if ( first == null || second == null ) {
                return false;
            }

            return first.SequenceEqual( second );
        }
        public static bool AreEqualIList<T>(IList<T> first, IList<T> second) {
            if ( Object.ReferenceEquals( first, second) ) {
                return true;
            }

            if ( first == null || second == null ) {
                return false;
            }

            return first.SequenceEqual( second );
        }
        public static bool AreEqualList<T>(List<T> first, List<T> second) {
            if ( Object.ReferenceEquals( first, second) ) {
                return true;
            }

            if ( first == null || second == null ) {
                return false;
            }

            return first.SequenceEqual( second );
        }
    }
    /// <summary>
    /// sources are the nodes this one depends on and dependents are the reverse links; DependsOn
    /// and RemoveDependency update both lists together.
    /// </summary>
    internal class DependencyNode {
        private bool isActive;
        private NodeGroup group;
        private readonly System.Action onDeactivate;
        readonly List<DependencyNode> sources = new List<DependencyNode>();
        readonly List<DependencyNode> dependents = new List<DependencyNode>();
        public bool IsActive {
            get {
                return this.isActive;
            }
        }
        public IEnumerable<DependencyNode> Sources {
            get {
                return this.sources;
            }
        }
        public IEnumerable<DependencyNode> Dependents {
            get {
                return this.dependents;
            }
        }
        /// <summary>
        /// pending is set by Activate and cleared by Flush, so several activations between flushes
        /// cost a single propagation pass.
        /// </summary>
        internal class NodeGroup {
            private bool pending;
            readonly List<DependencyNode> members = new List<DependencyNode>();
            public IEnumerable<DependencyNode> Members {
                get {
                    return this.members;
                }
            }
            public void Add(DependencyNode node) {
                this.members.Add( node );
                node.group = this;
            }
            public void Remove(DependencyNode node) {
                if ( this.members.Remove( node) ) {
                    node.group = null;
                }
            }
            public void MarkPending() {
                this.pending = true;
            }
            public void Flush() {
                if ( this.pending ) {
                    this.PropagateAll();
                    this.pending = false;
                }
            }
            void PropagateAll() {
                foreach ( DependencyNode member in this.members) {
                    Propagate( member);
                }
            }
            /// <summary>
            /// An active node marks every source active directly, without MarkPending; recursion
            /// then visits all sources whether or not this node was active, so activation reaches
            /// any depth. E.g. if member A is active, A depends on B and B on C, one Flush makes B
            /// and then C active.
            /// </summary>
            static void Propagate(DependencyNode node) {
                if ( node.isActive ) {
                    foreach ( DependencyNode source in node.Sources) {
                        source.isActive = true;
                    }
                }

                foreach ( DependencyNode source in node.Sources) {
                    Propagate( source);
                }
            }
        }
        public DependencyNode(System.Action onDeactivate = null) {
            this.onDeactivate = onDeactivate;
        }
        public void Activate() {
            // Only a change from inactive to active marks the group pending; sources stay
            // untouched until the group flushes.
            if (!this.isActive) {
                this.isActive = true;
                this.group.MarkPending();
            }
        }
        public void Deactivate() {
            // Flushing first lets pending activations land before the check, so a node made active
            // only through propagation is still torn down here.
            this.group.Flush();
            if (this.isActive) {
                // Dependents are deactivated before this node, so each goes down before the node
                // it relies on; the callback then runs while IsActive still reads true.
                foreach (var dependent in Dependents)
                {
                    dependent.Deactivate();
                }
                onDeactivate?.Invoke();
                this.isActive = false;
            }
        }
        public void DependsOn(DependencyNode node) {
            // Throws InvalidOperationException unless this node has a group and the source is
            // ungrouped or already in the same group. The source takes this node's group without
            // joining its Members, which is what lets RemoveDependency release it later. Linking
            // the same pair twice stores the link twice, and each RemoveDependency call removes
            // one copy.
            if ( this.group == null || (node.group != null && !ReferenceEquals( node.group, this.group ) ) ) {
                throw new InvalidOperationException();
            }

            this.sources.Add( node );
            node.dependents.Add( this );
            node.group = this.group;
        }
        public void RemoveDependency(DependencyNode node) {
            this.sources.Remove( node );
            node.dependents.Remove( this );
            // A source with no dependents left that is not one of the group's Members drops out of
            // the group, so it may later join another group.
            if ( node.dependents.Count == 0 && node.group != null && !node.group.Members.Contains( node ) ) {
                node.group = null;
            }
        }
    }
}
