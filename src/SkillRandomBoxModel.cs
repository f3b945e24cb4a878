/*
 * Pairs a level with a string-keyed table of ints, which starts out empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillRandomBoxModel {
    public int level;
    public Dictionary<string, int> randomBox = new Dictionary<string, int>();
}
