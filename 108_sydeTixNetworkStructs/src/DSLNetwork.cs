/*
 * Network subclass fixed to the DSL media type, adding no members of its own.
 */
using System;
using sydeTix.Constants;

namespace sydeTix.NetworkStructs {
	public class DSLNetwork : Network, ICloneable {

		public DSLNetwork() : base(EnumMediaType.DSL) {
			
		}

		/// <summary>
		/// ICloneable interface member
		/// </summary>
		public override object Clone() {
			// Shallow copy, so the clone shares any reference-typed member values with this
			// object.
			return this.MemberwiseClone();
		}
	}
}
