/*
 * Shows one component in the design console. If the component still exists, it adds an Enabled
 * toggle for Behaviours and lists the current value of each public field. The field metadata is
 * gathered once in the constructor, and the values are read again on every OnGUI call.
 */
using System;
using System.Reflection;
using UnityEngine;

public class DesignConsoleHierarchyBrowserComponentScreen : DesignConsoleScreen {

    Component Component;

    FieldInfo[] fields;

    public DesignConsoleHierarchyBrowserComponentScreen(Component component)
        : base(component.name + "(" + component.GetType() + ")") {
            Component = component;
            fields = component.GetType().GetFields();
        }

        public override void OnGUI(DesignConsoleDisplayer displayer) {
            // Unity's overloaded bool check treats a destroyed component as false even when the C#
            // reference is not null.
            if (!Component) {
                DesignConsoleTextControl.DisplayOnce("Component has been destroyed.");
            } else {

                Behaviour behaviour = Component as Behaviour;
                if (behaviour) {
                    behaviour.enabled = DesignConsoleToggleControl.DisplayOnce("Enabled", behaviour.enabled);
                }

                foreach (FieldInfo f in fields) {

                    if(f.IsPublic )
                        DesignConsoleTextControl.DisplayOnce(f.Name + ": ", Convert.ToString(f.GetValue(Component)));
                }
            }
        }


    }
