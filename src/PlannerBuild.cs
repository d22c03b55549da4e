/*
 * Component exposing one public integer update number, initially zero.
 */
using UnityEngine;

public class PlannerBuild : SingletonMonoBehaviour<PlannerBuild>
{
    public int updateNumber = 0;
}
