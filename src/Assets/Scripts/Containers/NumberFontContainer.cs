/*
 * Binary container for "numberfont.png" files whose metadata is kept in the project's
 * NumberFontMetaData dictionary under this ID; reading MetaData creates and stores a blank entry
 * when none exists, so it never returns a missing entry.
 */
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities;

public class NumberFontContainer : ContainerBaseBinary
{
    public override string Extension
    {
        get
        {
            return "numberfont.png";
        }
    }

    public Project_NumberFontMetaData MetaData
    {
        get
        {
            var data = Manager.Instance.ProjectBase.Data.NumberFontMetaData;
            if (!data.ContainsKey(ID))
            {
                data[ID] = new Project_NumberFontMetaData();
            }
            return data[ID];
        }
    }
}
