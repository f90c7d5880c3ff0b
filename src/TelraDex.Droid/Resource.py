#!/usr/bin/env python3
# Makes the Resource class (Resource.designer.cs) from the Android resources with Debian's aapt,
# as the Xamarin.Android build does: aapt numbers the resources (R.java), the names keep the case of the files.
import os, re, shutil, subprocess, sys

res, manifest, work, output, namespace = sys.argv[1:6]
shutil.rmtree(work, ignore_errors=True)
noms = {}
for dossier in os.listdir(res):
    os.makedirs(os.path.join(work, 'res', dossier))
    for fichier in os.listdir(os.path.join(res, dossier)):
        nom = os.path.splitext(fichier)[0]
        noms[(dossier.split('-')[0], nom.lower())] = nom
        shutil.copy(os.path.join(res, dossier, fichier), os.path.join(work, 'res', dossier, fichier.lower()))

gen = os.path.join(work, 'gen')
os.makedirs(gen)
subprocess.run(['aapt', 'package', '-f', '-m', '-J', gen, '-M', manifest, '-S', os.path.join(work, 'res'),
                '-I', '/usr/share/android-framework-res/framework-res.apk'], check=True)
r_java = next(os.path.join(d, 'R.java') for d, _, f in os.walk(gen) if 'R.java' in f)

lignes = ['// Generated at build by Resource.py from the Android resources (aapt); do not edit.',
          'namespace ' + namespace, '{', '    public partial class Resource', '    {']
for classe, corps in re.findall(r'public static final class (\w+) \{(.*?)\n    \}', open(r_java).read(), re.S):
    lignes += ['        public partial class ' + classe[0].upper() + classe[1:], '        {']
    for nom, valeur in re.findall(r'public static final int (\w+)=(0x[0-9a-f]+);', corps):
        lignes.append('            public const int %s = %s;' % (noms.get((classe, nom), nom), valeur))
    lignes.append('        }')
lignes += ['    }', '}', '']
open(output, 'w').write('\n'.join(lignes))
