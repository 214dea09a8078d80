/*
 * Declares an empty class with no members in the Pellabex namespace.
 */
using UnityEngine;

namespace Pellabex {
	public class LoadFromFileExample {
	}
}
