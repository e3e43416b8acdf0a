using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvira.Tools
{
    /// <summary>
    /// Asset holding the projects that this package can build, with the one selected for this
    /// build. Loaded from Resources/Solvira/Projects.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(fileName = "Projects", menuName = "Solvira/Projects", order = 0)]
    public class Projects : ScriptableObject
    {
        static Projects instance;

        public static Projects Instance
        {
            get
            {
                if (!instance)
                {
                    instance = Resources.Load<Projects>(SolviraPackageResources.resourcesFilePath + "/Projects");
                }
                return instance;
            }
        }

        public List<Project> projects = new List<Project>();
        public int selectedProject;

        /// <summary>
        /// Returns null when there is no asset or the selected index is out of range.
        /// </summary>
        public static Project GetProject()
        {
            var projects = Instance?.projects;
            int index = GetProjectIndex();
            return projects != null && index >= 0 && index < projects.Count ? projects[index] : null;
        }

        public static int GetProjectIndex() => Instance ? Instance.selectedProject : -1;

        public static void SelectProject(int index)
        {
            Instance.selectedProject = index;
        }
    }

    /// <summary>
    /// One project: what it is, which helpers it uses, and its licence keys.
    /// </summary>
    [Serializable]
    public class Project
    {
        public BuildData buildData = new BuildData();
        public PackageData packageData = new PackageData();
        public LicenseData licenseData = new LicenseData();

        public BuildData BuildData => buildData;
        public PackageData PackageData => packageData;
    }
}
